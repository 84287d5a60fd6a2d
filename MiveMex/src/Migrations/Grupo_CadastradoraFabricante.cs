/*
 * Adds a required integer cadastradora_fabricante column to Grupo, with no index or foreign key;
 * Down drops it.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class Grupo_CadastradoraFabricante : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Grupo", "cadastradora_fabricante", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Grupo", "cadastradora_fabricante");
        }
    }
}
