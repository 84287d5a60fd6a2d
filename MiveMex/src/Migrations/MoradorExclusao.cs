/*
 * Adds a required integer column, pessoa_exclusao, to dbo.Morador. Down drops it and its values.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class MoradorExclusao : DbMigration
    {
        public override void Up()
        {
            // No default is given, so existing rows take the provider's default for a non-nullable
            // int.
            AddColumn("dbo.Morador", "pessoa_exclusao", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Morador", "pessoa_exclusao");
        }
    }
}
