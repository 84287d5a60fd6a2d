/*
 * Replaces the userid_controlid column of MoradorModulo with a non-null long column userid, and
 * Down swaps them back.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class MoradorModulo1 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.MoradorModulo", "userid", c => c.Long(nullable: false));
            // Values in the dropped column are not copied into userid.
            DropColumn("dbo.MoradorModulo", "userid_controlid");
        }
        
        public override void Down()
        {
            AddColumn("dbo.MoradorModulo", "userid_controlid", c => c.Long(nullable: false));
            DropColumn("dbo.MoradorModulo", "userid");
        }
    }
}
