/*
 * Migration that creates an Area table and a Passagem table, then gives ReceptorSaida two nullable
 * int columns, one of which is a foreign key to Area. Up creates the tables before adding the
 * foreign keys that point at them. Down undoes each step in reverse dependency order.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Area : DbMigration
    {
        public override void Up()
        {
            // The area key has no identity setting, so the database does not generate its values
            // and inserts must supply them.
            CreateTable(
                "dbo.Area",
                c => new
                    {
                        area = c.Int(nullable: false),
                        descricao = c.String(),
                    })
                .PrimaryKey(t => t.area);
            
            // Passagem is created after Area because its area_id foreign key points there.
            // Deleting an Area row also deletes its Passagem rows. The Morador link is nullable
            // and has no cascade.
            CreateTable(
                "dbo.Passagem",
                c => new
                    {
                        id_local = c.Int(nullable: false, identity: true),
                        receptor_id = c.Int(),
                        area_id = c.Int(nullable: false),
                        codigo = c.Int(),
                        morador_id_local = c.Int(),
                        data_inicial = c.DateTime(),
                        data_final = c.DateTime(),
                        valido = c.DateTime(nullable: false),
                        data_registro = c.DateTime(),
                        passagem = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.id_local)
                .ForeignKey("dbo.Area", t => t.area_id, cascadeDelete: true)
                .ForeignKey("dbo.Morador", t => t.morador_id_local)
                .Index(t => t.passagem, unique: true)
                .Index(t => t.area_id)
                .Index(t => t.morador_id_local);
            
            AddColumn("dbo.ReceptorSaida", "bloqueia_idade_ate", c => c.Int());
            // area_id is nullable, so existing ReceptorSaida rows stay valid with no area. The
            // index comes before the foreign key, which has no cascade, so deleting a referenced
            // Area row is refused.
            AddColumn("dbo.ReceptorSaida", "area_id", c => c.Int());
            CreateIndex("dbo.ReceptorSaida", "area_id");
            AddForeignKey("dbo.ReceptorSaida", "area_id", "dbo.Area", "area");
        }
        
        public override void Down()
        {
            // All foreign keys are dropped first, because their columns and target tables cannot
            // be removed while the constraints still refer to them.
            DropForeignKey("dbo.Passagem", "morador_id_local", "dbo.Morador");
            DropForeignKey("dbo.Passagem", "area_id", "dbo.Area");
            DropForeignKey("dbo.ReceptorSaida", "area_id", "dbo.Area");
            DropIndex("dbo.Passagem", new[] { "morador_id_local" });
            DropIndex("dbo.Passagem", new[] { "area_id" });
            DropIndex("dbo.Passagem", new[] { "passagem" });
            DropIndex("dbo.ReceptorSaida", new[] { "area_id" });
            DropColumn("dbo.ReceptorSaida", "area_id");
            DropColumn("dbo.ReceptorSaida", "bloqueia_idade_ate");
            // Passagem is dropped before Area because it held a reference to Area.
            DropTable("dbo.Passagem");
            DropTable("dbo.Area");
        }
    }
}
