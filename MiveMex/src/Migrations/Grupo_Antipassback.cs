/*
 * Adds a required smallint antipassback column to Grupo, and Down drops it again.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class Grupo_Antipassback : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Grupo", "antipassback", c => c.Short(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Grupo", "antipassback");
        }
    }
}
