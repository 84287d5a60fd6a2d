/*
 * Defines a migration whose Up creates dbo.BandwidthUsage with the same columns as
 * CreateBandwidthUsageTable and whose Down drops it; its Id timestamp places it after that
 * migration.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class CreateBandwidthUsageTable2 : DbMigration
    {
        public override void Up()
        {
            // dataHora defaults to 2000-01-01 with an unspecified DateTimeKind, and the
            // 15-character limit on ip fits a dotted IPv4 address such as 255.255.255.255.
            CreateTable(
                "dbo.BandwidthUsage",
                c => new
                    {
                        id = c.Int(nullable: false, identity: true),
                        ip = c.String(nullable: false, maxLength: 15, defaultValue: ""),
                        upValue = c.String(maxLength: 15, defaultValue: ""),
                        downValue = c.String(maxLength: 15, defaultValue: ""),
                        measuredValue = c.String(maxLength: 15, defaultValue: ""),
                        measurementInterval = c.Int(nullable: false),
                        dataHora = c.DateTime(nullable: false, defaultValue: new DateTime(2000, 1, 1, 0, 0, 0, 0, DateTimeKind.Unspecified)),
                    })
                .PrimaryKey(t => t.id);
            
        }
        
        public override void Down()
        {
            // Rolling back removes the whole table together with every measurement stored in it.
            DropTable("dbo.BandwidthUsage");
        }
    }
}
