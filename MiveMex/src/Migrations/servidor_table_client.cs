/*
 * Migration adding a nullable boolean servidor column to Client, so existing rows get no value;
 * Down removes the column.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class servidor_table_client : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Client", "servidor", c => c.Boolean());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Client", "servidor");
        }
    }
}
