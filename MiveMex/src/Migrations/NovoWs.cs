/*
 * Creates the tables dbo.ModuloFabricante and dbo.ModuloModelo and adds the nullable int columns
 * cond to dbo.Unidade and fabricante to dbo.ModuloTipo. Down undoes every step in the opposite
 * order.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class NovoWs : DbMigration
    {
        public override void Up()
        {
            // The key is a non-nullable int without identity, so inserts must supply
            // modulo_fabricante values.
            CreateTable(
                "dbo.ModuloFabricante",
                c => new
                    {
                        modulo_fabricante = c.Int(nullable: false),
                        descricao = c.String(),
                    })
                .PrimaryKey(t => t.modulo_fabricante);
            
            // No foreign key is declared for modulo_fabricante, so the database does not check it
            // against dbo.ModuloFabricante.
            CreateTable(
                "dbo.ModuloModelo",
                c => new
                    {
                        modulo_modelo = c.Int(nullable: false),
                        descricao = c.String(),
                        modulo_fabricante = c.Int(nullable: false),
                        modulo_tipo = c.Int(),
                        num_modelo = c.String(),
                    })
                .PrimaryKey(t => t.modulo_modelo);
            
            // Both added columns are nullable, so existing rows need no default.
            AddColumn("dbo.Unidade", "cond", c => c.Int());
            AddColumn("dbo.ModuloTipo", "fabricante", c => c.Int());
        }
        
        public override void Down()
        {
            DropColumn("dbo.ModuloTipo", "fabricante");
            DropColumn("dbo.Unidade", "cond");
            DropTable("dbo.ModuloModelo");
            DropTable("dbo.ModuloFabricante");
        }
    }
}
