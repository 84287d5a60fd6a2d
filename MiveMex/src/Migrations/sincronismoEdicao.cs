/*
 * Adds a required flag sincronizado_edicao to Modulo on Up, fills it for existing rows, and drops
 * it on Down.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class sincronismoEdicao : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Modulo", "sincronizado_edicao", c => c.Boolean(nullable: false));
            // The condition is constant, so every existing module is stored as true.
            Sql("UPDATE dbo.\"Modulo\" SET sincronizado_edicao = " + (true ? "true" : "false") + ";");
        }
        
        public override void Down()
        {
            DropColumn("dbo.Modulo", "sincronizado_edicao");
        }
    }
}
