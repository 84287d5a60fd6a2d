/*
 * Adds a required boolean sincronizado column to dbo.EncomendaPublica and gives it no explicit
 * default. Down drops the column with its data.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class adicionado_sincronizado : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.EncomendaPublica", "sincronizado", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.EncomendaPublica", "sincronizado");
        }
    }
}
