/*
 * Removes the foreign key from VisitanteDestino.destino_condominio_id to Condominio, and its
 * index, so the value need not match a Condominio row; Down recreates the index first, then the
 * constraint.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class CondominioIrmao4 : DbMigration
    {
        public override void Up()
        {
            DropForeignKey("dbo.VisitanteDestino", "destino_condominio_id", "dbo.Condominio");
            DropIndex("dbo.VisitanteDestino", new[] { "destino_condominio_id" });
        }
        
        public override void Down()
        {
            CreateIndex("dbo.VisitanteDestino", "destino_condominio_id");
            AddForeignKey("dbo.VisitanteDestino", "destino_condominio_id", "dbo.Condominio", "condominio");
        }
    }
}
