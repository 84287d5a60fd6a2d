/*
 * Adds a string column serial_wiegand to Dispositivo, and drops it on downgrade.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class SerialWiegand : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Dispositivo", "serial_wiegand", c => c.String());
        }
        
        public override void Down()
        {
            // Dropping the column discards any values it holds.
            DropColumn("dbo.Dispositivo", "serial_wiegand");
        }
    }
}
