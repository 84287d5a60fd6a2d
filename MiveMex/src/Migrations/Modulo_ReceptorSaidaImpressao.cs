/*
 * Gives each Modulo an optional reference to a ReceptorSaida through receptor_saida_impressao_id,
 * indexed and keyed to receptor_saida; Down removes the constraint, index and column in that
 * order.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class Modulo_ReceptorSaidaImpressao : DbMigration
    {
        public override void Up()
        {
            // Nullable, so existing Modulo rows can stay without a ReceptorSaida.
            AddColumn("dbo.Modulo", "receptor_saida_impressao_id", c => c.Int());
            CreateIndex("dbo.Modulo", "receptor_saida_impressao_id");
            AddForeignKey("dbo.Modulo", "receptor_saida_impressao_id", "dbo.ReceptorSaida", "receptor_saida");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.Modulo", "receptor_saida_impressao_id", "dbo.ReceptorSaida");
            DropIndex("dbo.Modulo", new[] { "receptor_saida_impressao_id" });
            DropColumn("dbo.Modulo", "receptor_saida_impressao_id");
        }
    }
}
