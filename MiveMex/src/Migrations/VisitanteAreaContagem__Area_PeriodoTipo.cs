/*
 * Adds a required integer column periodo_tipo to the Area table in Up; Down drops it, so the two
 * steps mirror each other.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class VisitanteAreaContagem__Area_PeriodoTipo : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Area", "periodo_tipo", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Area", "periodo_tipo");
        }
    }
}
