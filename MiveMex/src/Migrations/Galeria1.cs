/*
 * Adds to Galeria an optional binary column imagem_original and a required timestamp dt_update.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Galeria1 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Galeria", "imagem_original", c => c.Binary());
            AddColumn("dbo.Galeria", "dt_update", c => c.DateTime(nullable: false));
        }
        
        public override void Down()
        {
            // Columns are dropped in the reverse order of their addition in Up.
            DropColumn("dbo.Galeria", "dt_update");
            DropColumn("dbo.Galeria", "imagem_original");
        }
    }
}
