/*
 * Makes dbo.Grupo.cadastradora_fabricante non-nullable, and Down makes it nullable again.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class Grupo_CadastradoraFabricante1 : DbMigration
    {
        public override void Up()
        {
            // This step fails if any existing row still holds NULL in this column.
            AlterColumn("dbo.Grupo", "cadastradora_fabricante", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            AlterColumn("dbo.Grupo", "cadastradora_fabricante", c => c.Int());
        }
    }
}
