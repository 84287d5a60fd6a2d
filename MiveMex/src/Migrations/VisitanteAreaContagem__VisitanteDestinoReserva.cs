/*
 * Links VisitanteDestino to Reserva through a new nullable reserva_id column, indexed and tied by
 * a foreign key to the reserva column of Reserva.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class VisitanteAreaContagem__VisitanteDestinoReserva : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.VisitanteDestino", "reserva_id", c => c.Int());
            CreateIndex("dbo.VisitanteDestino", "reserva_id");
            AddForeignKey("dbo.VisitanteDestino", "reserva_id", "dbo.Reserva", "reserva");
        }
        
        public override void Down()
        {
            // Undoes Up in reverse order, since the column cannot be dropped while the key and
            // index still depend on it.
            DropForeignKey("dbo.VisitanteDestino", "reserva_id", "dbo.Reserva");
            DropIndex("dbo.VisitanteDestino", new[] { "reserva_id" });
            DropColumn("dbo.VisitanteDestino", "reserva_id");
        }
    }
}
