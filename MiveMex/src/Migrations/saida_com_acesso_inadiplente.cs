/*
 * Adds a nullable integer column, acesso_inadiplente, to dbo.ReceptorSaida, so existing rows hold
 * null. Down drops the column and its data.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class saida_com_acesso_inadiplente : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ReceptorSaida", "acesso_inadiplente", c => c.Int());
        }
        
        public override void Down()
        {
            DropColumn("dbo.ReceptorSaida", "acesso_inadiplente");
        }
    }
}
