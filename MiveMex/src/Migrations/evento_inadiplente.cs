/*
 * Entity Framework migration that adds a nullable integer column evento_inadiplente to
 * dbo.Condominio; Down drops it again.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class evento_inadiplente : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Condominio", "evento_inadiplente", c => c.Int());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Condominio", "evento_inadiplente");
        }
    }
}
