/*
 * Adds a nullable integer condominio_origem column, with no foreign key, to both Ocorrencia and
 * VisitanteDestino, so existing rows get null; Down drops both in reverse order.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class Ocorrencia_VisitanteDestino__condominio_origem : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Ocorrencia", "condominio_origem", c => c.Int());
            AddColumn("dbo.VisitanteDestino", "condominio_origem", c => c.Int());
        }
        
        public override void Down()
        {
            DropColumn("dbo.VisitanteDestino", "condominio_origem");
            DropColumn("dbo.Ocorrencia", "condominio_origem");
        }
    }
}
