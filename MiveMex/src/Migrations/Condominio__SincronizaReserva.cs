/*
 * Adds a required boolean column sinc_reserva to the Condominio table in Up, and Down drops that
 * same column to revert the schema.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Condominio__SincronizaReserva : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Condominio", "sinc_reserva", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Condominio", "sinc_reserva");
        }
    }
}
