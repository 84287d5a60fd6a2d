/*
 * Adds the required boolean column sincronizado to Client and then runs raw SQL that deletes every
 * Client row; Down only drops the column.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class sincronizado_client : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Client", "sincronizado", c => c.Boolean(nullable: false));
            Sql("delete from dbo.\"Client\"");
        }
        
        public override void Down()
        {
            DropColumn("dbo.Client", "sincronizado");
        }
    }
}
