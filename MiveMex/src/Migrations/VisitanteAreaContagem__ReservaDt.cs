/*
 * Replaces the Reserva date columns dtIni and dtFim with required datetime columns dt_inicio and
 * dt_fim, and Down brings back the old pair.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class VisitanteAreaContagem__ReservaDt : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Reserva", "dt_inicio", c => c.DateTime(nullable: false));
            AddColumn("dbo.Reserva", "dt_fim", c => c.DateTime(nullable: false));
            // The old columns are dropped only after both new ones have been added.
            DropColumn("dbo.Reserva", "dtIni");
            DropColumn("dbo.Reserva", "dtFim");
        }
        
        /// <summary>
        /// Mirrors Up: the old names are added back before the new columns are dropped.
        /// </summary>
        public override void Down()
        {
            AddColumn("dbo.Reserva", "dtFim", c => c.DateTime(nullable: false));
            AddColumn("dbo.Reserva", "dtIni", c => c.DateTime(nullable: false));
            DropColumn("dbo.Reserva", "dt_fim");
            DropColumn("dbo.Reserva", "dt_inicio");
        }
    }
}
