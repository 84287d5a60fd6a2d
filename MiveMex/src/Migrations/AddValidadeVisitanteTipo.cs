/*
 * Adds a required integer column validade to the VisitanteTipo table, and Down drops it again,
 * discarding any values stored there.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddValidadeVisitanteTipo : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.VisitanteTipo", "validade", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.VisitanteTipo", "validade");
        }
    }
}
