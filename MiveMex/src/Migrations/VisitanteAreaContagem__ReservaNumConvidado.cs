/*
 * Swaps the nullable integer column numConvidado on Reserva for num_convidado, adding the new
 * column before dropping the old one; Down swaps them back the same way.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class VisitanteAreaContagem__ReservaNumConvidado : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Reserva", "num_convidado", c => c.Int());
            DropColumn("dbo.Reserva", "numConvidado");
        }
        
        public override void Down()
        {
            AddColumn("dbo.Reserva", "numConvidado", c => c.Int());
            DropColumn("dbo.Reserva", "num_convidado");
        }
    }
}
