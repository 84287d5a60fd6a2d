/*
 * Adds a string column apelido to dbo.Client, null for existing rows; Down drops the column with
 * any values stored in it.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class apelidodaclient : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Client", "apelido", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Client", "apelido");
        }
    }
}
