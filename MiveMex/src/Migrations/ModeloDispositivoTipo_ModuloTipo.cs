/*
 * Migration creating dbo.ModeloDispositivoTipo, where each row ties to one dbo.ModuloTipo row and
 * one dbo.DispositivoTipo row; Down removes the table.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ModeloDispositivoTipo_ModuloTipo : DbMigration
    {
        public override void Up()
        {
            // The key column has no identity option, so inserts must supply its value. Both
            // foreign keys cascade, so deleting a referenced DispositivoTipo or ModuloTipo row
            // also deletes its rows here.
            CreateTable(
                "dbo.ModeloDispositivoTipo",
                c => new
                    {
                        modelo_dispositivo_tipo = c.Int(nullable: false),
                        modulo_tipo_id = c.Int(nullable: false),
                        dispositivo_tipo_id = c.Int(nullable: false),
                        habilitado = c.Boolean(nullable: false),
                        ordem = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.modelo_dispositivo_tipo)
                .ForeignKey("dbo.DispositivoTipo", t => t.dispositivo_tipo_id, cascadeDelete: true)
                .ForeignKey("dbo.ModuloTipo", t => t.modulo_tipo_id, cascadeDelete: true)
                .Index(t => t.dispositivo_tipo_id)
                .Index(t => t.modulo_tipo_id);
            
        }
        
        public override void Down()
        {
            // This reverses Up: the foreign keys go first, then their indexes, then the table.
            DropForeignKey("dbo.ModeloDispositivoTipo", "modulo_tipo_id", "dbo.ModuloTipo");
            DropForeignKey("dbo.ModeloDispositivoTipo", "dispositivo_tipo_id", "dbo.DispositivoTipo");
            DropIndex("dbo.ModeloDispositivoTipo", new[] { "modulo_tipo_id" });
            DropIndex("dbo.ModeloDispositivoTipo", new[] { "dispositivo_tipo_id" });
            DropTable("dbo.ModeloDispositivoTipo");
        }
    }
}
