/*
 * Adds a required integer pessoa column to ZonaTempo; Down drops it and its values.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class ZonaTempo_pessoa : DbMigration
    {
        public override void Up()
        {
            // Plain int, with no index or foreign key.
            AddColumn("dbo.ZonaTempo", "pessoa", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.ZonaTempo", "pessoa");
        }
    }
}
