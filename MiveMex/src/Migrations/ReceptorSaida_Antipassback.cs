/*
 * Migration adding two columns to ReceptorSaida: a required short antipassback and a nullable
 * double tempo_antipassback. Down drops them in the reverse of Up's order, losing their values.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ReceptorSaida_Antipassback : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ReceptorSaida", "antipassback", c => c.Short(nullable: false));
            AddColumn("dbo.ReceptorSaida", "tempo_antipassback", c => c.Double());
        }
        
        public override void Down()
        {
            DropColumn("dbo.ReceptorSaida", "tempo_antipassback");
            DropColumn("dbo.ReceptorSaida", "antipassback");
        }
    }
}
