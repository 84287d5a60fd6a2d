/*
 * Adds a required integer column, nivel, to dbo.Pessoa. Down drops it again.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class Pessoa_Nivel : DbMigration
    {
        public override void Up()
        {
            // Non-nullable with no default given, so existing rows take the provider's int
            // default.
            AddColumn("dbo.Pessoa", "nivel", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Pessoa", "nivel");
        }
    }
}
