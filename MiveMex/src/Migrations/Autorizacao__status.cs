/*
 * Adds a nullable integer status column to AutorizacaoAcesso. Down drops the column and any values
 * stored in it.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public sealed partial class Autorizacao__status : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.AutorizacaoAcesso", "status", c => c.Int());
        }
        
        public override void Down()
        {
            DropColumn("dbo.AutorizacaoAcesso", "status");
        }
    }
}
