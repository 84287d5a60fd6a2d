/*
 * Links dbo.ZonaTempo to dbo.AutorizacaoAcesso and dbo.ReceptorSaida by adding three required
 * integer columns and indexing and constraining two of them; Down undoes each step in reverse.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class ZonaTempo__saida_autorizacao : DbMigration
    {
        public override void Up()
        {
            // This column gets no index or foreign key, unlike the other two.
            AddColumn("dbo.ZonaTempo", "autorizacao_acesso_id", c => c.Int(nullable: false));
            AddColumn("dbo.ZonaTempo", "autorizacao_acesso_id_local", c => c.Int(nullable: false));
            AddColumn("dbo.ZonaTempo", "receptor_saida_id", c => c.Int(nullable: false));
            CreateIndex("dbo.ZonaTempo", "autorizacao_acesso_id_local");
            CreateIndex("dbo.ZonaTempo", "receptor_saida_id");
            // The constraint references id_local in dbo.AutorizacaoAcesso; adding it can fail if
            // existing rows hold values with no match there.
            AddForeignKey("dbo.ZonaTempo", "autorizacao_acesso_id_local", "dbo.AutorizacaoAcesso", "id_local");
            AddForeignKey("dbo.ZonaTempo", "receptor_saida_id", "dbo.ReceptorSaida", "receptor_saida");
        }
        
        public override void Down()
        {
            // Constraints are dropped before the indexes and columns they depend on, reversing the
            // order used in Up.
            DropForeignKey("dbo.ZonaTempo", "receptor_saida_id", "dbo.ReceptorSaida");
            DropForeignKey("dbo.ZonaTempo", "autorizacao_acesso_id_local", "dbo.AutorizacaoAcesso");
            DropIndex("dbo.ZonaTempo", new[] { "receptor_saida_id" });
            DropIndex("dbo.ZonaTempo", new[] { "autorizacao_acesso_id_local" });
            DropColumn("dbo.ZonaTempo", "receptor_saida_id");
            DropColumn("dbo.ZonaTempo", "autorizacao_acesso_id_local");
            DropColumn("dbo.ZonaTempo", "autorizacao_acesso_id");
        }
    }
}
