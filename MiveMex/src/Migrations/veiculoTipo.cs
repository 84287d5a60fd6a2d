/*
 * Links each dbo.VeiculoModelo row to a dbo.VeiculoTipo row through a required, indexed
 * veiculoTipo_id column that references the tipo column.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class veiculoTipo : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.VeiculoModelo", "veiculoTipo_id", c => c.Int(nullable: false));
            CreateIndex("dbo.VeiculoModelo", "veiculoTipo_id");
            AddForeignKey("dbo.VeiculoModelo", "veiculoTipo_id", "dbo.VeiculoTipo", "tipo");
        }
        
        public override void Down()
        {
            // The constraint goes first, because its index and column cannot be dropped while it
            // references them.
            DropForeignKey("dbo.VeiculoModelo", "veiculoTipo_id", "dbo.VeiculoTipo");
            DropIndex("dbo.VeiculoModelo", new[] { "veiculoTipo_id" });
            DropColumn("dbo.VeiculoModelo", "veiculoTipo_id");
        }
    }
}
