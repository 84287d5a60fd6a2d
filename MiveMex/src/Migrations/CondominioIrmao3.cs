/*
 * Removes the foreign key from Visitante.ultima_visita_condominio_id to Condominio, and its index,
 * so the column no longer must match a Condominio row; Down recreates the index before the
 * constraint.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class CondominioIrmao3 : DbMigration
    {
        public override void Up()
        {
            DropForeignKey("dbo.Visitante", "ultima_visita_condominio_id", "dbo.Condominio");
            DropIndex("dbo.Visitante", new[] { "ultima_visita_condominio_id" });
        }
        
        public override void Down()
        {
            CreateIndex("dbo.Visitante", "ultima_visita_condominio_id");
            AddForeignKey("dbo.Visitante", "ultima_visita_condominio_id", "dbo.Condominio", "condominio");
        }
    }
}
