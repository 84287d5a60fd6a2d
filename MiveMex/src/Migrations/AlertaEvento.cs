/*
 * Adds the non-null boolean som_evento to ReceptorSaida, and drops it again on downgrade.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AlertaEvento : DbMigration
    {
        public override void Up()
        {
            // The default of false gives rows already in the table a value.
            AddColumn("dbo.ReceptorSaida", "som_evento", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.ReceptorSaida", "som_evento");
        }
    }
}
