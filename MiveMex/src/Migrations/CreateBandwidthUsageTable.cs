/*
 * Defines a migration that creates the dbo.BandwidthUsage table in Up and removes it in Down;
 * Entity Framework orders it after Initial by the timestamp prefix of its Id.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;

    public partial class CreateBandwidthUsageTable : DbMigration
    {
        public override void Up()
        {
            // ip is required, while upValue, downValue and measuredValue are nullable text of at
            // most 15 characters that become empty strings when an insert leaves them out;
            // measurementInterval has no default and must always be given.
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
            // Drops the table along with its rows; no other table references it, so no key or
            // index has to be removed first.
            DropTable("dbo.BandwidthUsage");
        }
    }
}
