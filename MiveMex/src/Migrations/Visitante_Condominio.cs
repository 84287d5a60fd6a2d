/*
 * Gives each visitor an optional link to a condominium through the new nullable column
 * ultima_visita_condominio_id, backed by an index and a foreign key.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class Visitante_Condominio : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Visitante", "ultima_visita_condominio_id", c => c.Int());
            CreateIndex("dbo.Visitante", "ultima_visita_condominio_id");
            AddForeignKey("dbo.Visitante", "ultima_visita_condominio_id", "dbo.Condominio", "condominio");
        }
        
        public override void Down()
        {
            // The constraint and index go first, because the column cannot be dropped while they
            // depend on it.
            DropForeignKey("dbo.Visitante", "ultima_visita_condominio_id", "dbo.Condominio");
            DropIndex("dbo.Visitante", new[] { "ultima_visita_condominio_id" });
            DropColumn("dbo.Visitante", "ultima_visita_condominio_id");
        }
    }
}
