/*
 * Adds a nullable string CondominioNome column to EventoExibicao, so existing rows start with
 * null; Down drops the column with its data.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class EventoExibicao__CondominioNome : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.EventoExibicao", "CondominioNome", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.EventoExibicao", "CondominioNome");
        }
    }
}
