/*
 * Adds two nullable int columns, limite_registros and pre_cadastro_margem, to Modulo; Down drops
 * them in the reverse order of creation, discarding their values.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class pre_cadastro_e_limite : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Modulo", "limite_registros", c => c.Int());
            AddColumn("dbo.Modulo", "pre_cadastro_margem", c => c.Int());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Modulo", "pre_cadastro_margem");
            DropColumn("dbo.Modulo", "limite_registros");
        }
    }
}
