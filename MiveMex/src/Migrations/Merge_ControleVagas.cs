/*
 * Has empty Up and Down, so it alters nothing and only stores its Target model snapshot.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class Merge_ControleVagas : DbMigration
    {
        public override void Up()
        {
        }
        
        public override void Down()
        {
        }
    }
}
