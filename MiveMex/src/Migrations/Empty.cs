/*
 * Up and Down change no schema, so applying or reverting this only updates the migration history.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class Empty : DbMigration
    {
        public override void Up()
        {
        }
        
        public override void Down()
        {
        }
    }
}
