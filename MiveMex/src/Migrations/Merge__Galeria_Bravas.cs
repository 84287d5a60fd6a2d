/*
 * Applies no schema change; its role is carrying the model snapshot in its Target resource.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class Merge__Galeria_Bravas : DbMigration
    {
        public override void Up()
        {
        }
        
        public override void Down()
        {
        }
    }
}
