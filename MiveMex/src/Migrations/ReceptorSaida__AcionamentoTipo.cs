/*
 * Migration adding a nullable int acionamento_tipo column to dbo.ReceptorSaida; Down drops the
 * column and any values stored in it.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class ReceptorSaida__AcionamentoTipo : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ReceptorSaida", "acionamento_tipo", c => c.Int());
        }
        
        public override void Down()
        {
            DropColumn("dbo.ReceptorSaida", "acionamento_tipo");
        }
    }
}
