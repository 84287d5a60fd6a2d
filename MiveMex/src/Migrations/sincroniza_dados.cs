/*
 * Adds a required boolean column sincroniza_dados to the Client table in Up, and Down drops that
 * column to revert the change.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class sincroniza_dados : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Client", "sincroniza_dados", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Client", "sincroniza_dados");
        }
    }
}
