/*
 * Adds a required integer column, pessoa_exclusao, to dbo.Dispositivo. Down removes it again.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class Dispositivo__PessoaExclusao : DbMigration
    {
        public override void Up()
        {
            // No default is given, so existing rows are filled with the provider's default for a
            // non-nullable int.
            AddColumn("dbo.Dispositivo", "pessoa_exclusao", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Dispositivo", "pessoa_exclusao");
        }
    }
}
