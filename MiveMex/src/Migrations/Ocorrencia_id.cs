/*
 * Adds two required integer columns, evento and ocorrencia_id, to the Evento table.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class Ocorrencia_id : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Evento", "evento", c => c.Int(nullable: false));
            AddColumn("dbo.Evento", "ocorrencia_id", c => c.Int(nullable: false));
        }
        
        /// <summary>
        /// Drops the columns in the reverse order of Up, so a rollback mirrors the forward steps.
        /// </summary>
        public override void Down()
        {
            DropColumn("dbo.Evento", "ocorrencia_id");
            DropColumn("dbo.Evento", "evento");
        }
    }
}
