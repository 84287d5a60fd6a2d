/*
 * Entity Framework migration that creates dbo.ReceptorSaidaBloco, a table linking dbo.Bloco rows
 * to dbo.ReceptorSaida rows; Down removes it along with its keys and indexes.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class receptor_saida_bloco : DbMigration
    {
        public override void Up()
        {
            // Both foreign keys cascade on delete, so removing a Bloco or ReceptorSaida row also
            // removes its link rows; the key receptor_saida_bloco is not declared as identity.
            CreateTable(
                "dbo.ReceptorSaidaBloco",
                c => new
                    {
                        receptor_saida_bloco = c.Int(nullable: false),
                        bloco_id = c.Int(nullable: false),
                        receptor_saida_id = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.receptor_saida_bloco)
                .ForeignKey("dbo.Bloco", t => t.bloco_id, cascadeDelete: true)
                .ForeignKey("dbo.ReceptorSaida", t => t.receptor_saida_id, cascadeDelete: true)
                .Index(t => t.receptor_saida_id)
                .Index(t => t.bloco_id);
            
        }
        
        public override void Down()
        {
            // Foreign keys and indexes are dropped before the table itself.
            DropForeignKey("dbo.ReceptorSaidaBloco", "receptor_saida_id", "dbo.ReceptorSaida");
            DropForeignKey("dbo.ReceptorSaidaBloco", "bloco_id", "dbo.Bloco");
            DropIndex("dbo.ReceptorSaidaBloco", new[] { "bloco_id" });
            DropIndex("dbo.ReceptorSaidaBloco", new[] { "receptor_saida_id" });
            DropTable("dbo.ReceptorSaidaBloco");
        }
    }
}
