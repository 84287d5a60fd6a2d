/*
 * Changes no schema; applying or reverting it only updates the migration history record.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class DtsZonaTempoNull : DbMigration
    {
        public override void Up()
        {
        }
        
        public override void Down()
        {
        }
    }
}
