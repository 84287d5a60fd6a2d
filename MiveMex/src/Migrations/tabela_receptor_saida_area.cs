/*
 * Creates dbo.ReceptorSaidaArea, a link table in which each row pairs one ReceptorSaida with one
 * Area and has its own identity key. Down removes the table.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class tabela_receptor_saida_area : DbMigration
    {
        public override void Up()
        {
            // With cascadeDelete, deleting an Area or ReceptorSaida row also deletes the link rows
            // that point at it. Each foreign key column also gets its own index.
            CreateTable(
                "dbo.ReceptorSaidaArea",
                c => new
                    {
                        receptor_saida_area = c.Int(nullable: false, identity: true),
                        receptor_saida_id = c.Int(nullable: false),
                        area_id = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.receptor_saida_area)
                .ForeignKey("dbo.Area", t => t.area_id, cascadeDelete: true)
                .ForeignKey("dbo.ReceptorSaida", t => t.receptor_saida_id, cascadeDelete: true)
                .Index(t => t.receptor_saida_id)
                .Index(t => t.area_id);
            
        }
        
        /// <summary>
        /// The foreign keys and indexes are dropped first because they depend on the table's
        /// columns. The table itself is dropped last.
        /// </summary>
        public override void Down()
        {
            DropForeignKey("dbo.ReceptorSaidaArea", "receptor_saida_id", "dbo.ReceptorSaida");
            DropForeignKey("dbo.ReceptorSaidaArea", "area_id", "dbo.Area");
            DropIndex("dbo.ReceptorSaidaArea", new[] { "area_id" });
            DropIndex("dbo.ReceptorSaidaArea", new[] { "receptor_saida_id" });
            DropTable("dbo.ReceptorSaidaArea");
        }
    }
}
