/*
 * Links VisitanteDestino to Area through a new nullable destino_area_id column, indexed and tied
 * by a foreign key to the area column of Area.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class VisitanteAreaContagem__VisitanteDestinoArea : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.VisitanteDestino", "destino_area_id", c => c.Int());
            CreateIndex("dbo.VisitanteDestino", "destino_area_id");
            AddForeignKey("dbo.VisitanteDestino", "destino_area_id", "dbo.Area", "area");
        }
        
        public override void Down()
        {
            // Undoes Up in reverse order, since the column cannot be dropped while the key and
            // index still depend on it.
            DropForeignKey("dbo.VisitanteDestino", "destino_area_id", "dbo.Area");
            DropIndex("dbo.VisitanteDestino", new[] { "destino_area_id" });
            DropColumn("dbo.VisitanteDestino", "destino_area_id");
        }
    }
}
