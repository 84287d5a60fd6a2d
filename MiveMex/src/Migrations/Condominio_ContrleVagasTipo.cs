/*
 * Adds a required integer column controle_vagas_tipo to the Condominio table, and Down removes it,
 * losing whatever values the rows held.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class Condominio_ContrleVagasTipo : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Condominio", "controle_vagas_tipo", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Condominio", "controle_vagas_tipo");
        }
    }
}
