/*
 * Adds a nullable double column tempo_timeout_sensor_porta to dbo.ReceptorSaida.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class tempo_timeout_sensor_porta : DbMigration
    {
        public override void Up()
        {
            // Because c.Double() is not given nullable: false, existing rows are left null.
            AddColumn("dbo.ReceptorSaida", "tempo_timeout_sensor_porta", c => c.Double());
        }
        
        public override void Down()
        {
            // Dropping the column also discards its stored values.
            DropColumn("dbo.ReceptorSaida", "tempo_timeout_sensor_porta");
        }
    }
}
