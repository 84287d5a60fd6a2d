/*
 * Adds a nullable interfonar flag to Unidade and sets it to false on every existing row, so that
 * Unidade__Interfonar1 can make it non-nullable.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Unidade__Interfonar : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Unidade", "interfonar", c => c.Boolean());
            Sql("UPDATE dbo.\"Unidade\" SET interfonar = false;");
        }
        
        public override void Down()
        {
            DropColumn("dbo.Unidade", "interfonar");
        }
    }
}
