/*
 * Replaces dispositivo_controlid on MoradorModulo with a non-null int column morador_modulo. Down
 * restores the old column and drops the new one.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class MoradorModulo2 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.MoradorModulo", "morador_modulo", c => c.Int(nullable: false));
            // No data moves between the two columns.
            DropColumn("dbo.MoradorModulo", "dispositivo_controlid");
        }
        
        public override void Down()
        {
            AddColumn("dbo.MoradorModulo", "dispositivo_controlid", c => c.Int(nullable: false));
            DropColumn("dbo.MoradorModulo", "morador_modulo");
        }
    }
}
