/*
 * Adds a nullable integer liberacao_status column to dbo.VisitanteDestino. Down drops it,
 * discarding any values stored there.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class VistanteDestino__liberacao_status : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.VisitanteDestino", "liberacao_status", c => c.Int());
        }
        
        public override void Down()
        {
            DropColumn("dbo.VisitanteDestino", "liberacao_status");
        }
    }
}
