/*
 * Ties each virtual button to a condominium by adding a required condominio_id column and filling
 * it on existing rows.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class Relacionamento_Cond_botoeira : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.BotaoVirtual", "condominio_id", c => c.Int(nullable: false));
            // Every existing button gets the same id, taken from whichever Condominio row the
            // subquery returns first.
            Sql("UPDATE dbo.\"BotaoVirtual\" SET condominio_id = (SELECT condominio FROM dbo.\"Condominio\" LIMIT 1)");
        }
        
        public override void Down()
        {
            DropColumn("dbo.BotaoVirtual", "condominio_id");
        }
    }
}
