/*
 * Adds a required integer column validade to the Grupo table, which RetirarValidadeGrupo, with a
 * later Id, removes again.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class ValidadeGrupo : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Grupo", "validade", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Grupo", "validade");
        }
    }
}
