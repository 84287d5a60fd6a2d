/*
 * Adds a nullable boolean flag cartao_virtual to dbo.Modulo, and Down drops it again.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class CartaoVirtual : DbMigration
    {
        public override void Up()
        {
            // The flag is nullable, so modules that already exist read NULL rather than false.
            AddColumn("dbo.Modulo", "cartao_virtual", c => c.Boolean());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Modulo", "cartao_virtual");
        }
    }
}
