/*
 * Migration adding a nullable int restricao_bloco_tipo column to dbo.ReceptorSaida; Down drops the
 * column along with its data.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class restricao_bloco_tipo_em_receptor_saida : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ReceptorSaida", "restricao_bloco_tipo", c => c.Int());
        }
        
        public override void Down()
        {
            DropColumn("dbo.ReceptorSaida", "restricao_bloco_tipo");
        }
    }
}
