/*
 * Changes MoradorModulo.userid from a required long to nullable text; Down restores the required
 * long type.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class userID : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.MoradorModulo", "userid", c => c.String());
        }
        
        public override void Down()
        {
            AlterColumn("dbo.MoradorModulo", "userid", c => c.Long(nullable: false));
        }
    }
}
