/*
 * Adds required start and end date columns to ZonaTempo; Down drops them in reverse order of
 * creation.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class DtsZonaTempo : DbMigration
    {
        public override void Up()
        {
            // Non-nullable here; DtsZonaTempoNull2 later makes both columns nullable.
            AddColumn("dbo.ZonaTempo", "dt_ini", c => c.DateTime(nullable: false));
            AddColumn("dbo.ZonaTempo", "dt_fim", c => c.DateTime(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.ZonaTempo", "dt_fim");
            DropColumn("dbo.ZonaTempo", "dt_ini");
        }
    }
}
