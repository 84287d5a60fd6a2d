/*
 * Entity Framework migration that adds a nullable string column firmware to dbo.Modulo in Up and
 * drops it in Down.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class campoFirmware : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Modulo", "firmware", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Modulo", "firmware");
        }
    }
}
