/*
 * Relaxes the dt_ini and dt_fim columns on ZonaTempo to nullable dates; Down restores NOT NULL on
 * both.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class DtsZonaTempoNull2 : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.ZonaTempo", "dt_ini", c => c.DateTime());
            AlterColumn("dbo.ZonaTempo", "dt_fim", c => c.DateTime());
        }
        
        public override void Down()
        {
            // Reverting fails if any row holds NULL in either column by then.
            AlterColumn("dbo.ZonaTempo", "dt_fim", c => c.DateTime(nullable: false));
            AlterColumn("dbo.ZonaTempo", "dt_ini", c => c.DateTime(nullable: false));
        }
    }
}
