/*
 * Adds a nullable string column nome_curto to CondominioRelacionado, so existing rows start with
 * null; Down drops the column and its values.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class CondominioRelacionado__NomeCurto : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.CondominioRelacionado", "nome_curto", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.CondominioRelacionado", "nome_curto");
        }
    }
}
