/*
 * Records a migration step that changes no schema, because Up and Down are both empty.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class EmptyMigration2 : DbMigration
    {
        public override void Up()
        {
        }
        
        public override void Down()
        {
        }
    }
}
