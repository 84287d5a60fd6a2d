/*
 * Adds a nullable text column url_rtsp to Modulo. Down drops it and leaves the other Modulo
 * columns untouched.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Modulo__Rtsp : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Modulo", "url_rtsp", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Modulo", "url_rtsp");
        }
    }
}
