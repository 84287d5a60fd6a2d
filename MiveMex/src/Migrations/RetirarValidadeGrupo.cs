/*
 * Removes the validade column that ValidadeGrupo added to the Grupo table.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class RetirarValidadeGrupo : DbMigration
    {
        public override void Up()
        {
            DropColumn("dbo.Grupo", "validade");
        }
        
        /// <summary>
        /// Re-adds validade as a required integer, but the values dropped by Up are not restored.
        /// </summary>
        public override void Down()
        {
            AddColumn("dbo.Grupo", "validade", c => c.Int(nullable: false));
        }
    }
}
