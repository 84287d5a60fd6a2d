/*
 * Adds a required integer column ocorrencia_id_local to the Evento table, and Down drops it,
 * discarding its stored values.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class Ocorrencia_id_local : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Evento", "ocorrencia_id_local", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Evento", "ocorrencia_id_local");
        }
    }
}
