/*
 * Creates a Pais table keyed by a string column and links each Visitante row to it through an
 * optional pais_id foreign key; Down undoes these steps in reverse order.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Pais : DbMigration
    {
        public override void Up()
        {
            CreateTable(
                "dbo.Pais",
                c => new
                    {
                        pais = c.String(nullable: false, maxLength: 128),
                    })
                .PrimaryKey(t => t.pais);
            
            AddColumn("dbo.Visitante", "pais_id", c => c.String(maxLength: 128));
            CreateIndex("dbo.Visitante", "pais_id");
            AddForeignKey("dbo.Visitante", "pais_id", "dbo.Pais", "pais");
        }
        
        public override void Down()
        {
            // The constraint goes first, since dbo.Pais cannot be dropped while dbo.Visitante
            // still references it.
            DropForeignKey("dbo.Visitante", "pais_id", "dbo.Pais");
            DropIndex("dbo.Visitante", new[] { "pais_id" });
            DropColumn("dbo.Visitante", "pais_id");
            DropTable("dbo.Pais");
        }
    }
}
