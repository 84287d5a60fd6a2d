/*
 * Links each Dispositivo to an AutorizacaoAcesso through autorizacao_acesso_id_local, which is
 * indexed and constrained to id_local; the plain autorizacao_acesso_id column gets no index or
 * key.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class Dispositivo_AutorizacaoAcesso : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Dispositivo", "autorizacao_acesso_id", c => c.Int(nullable: false));
            AddColumn("dbo.Dispositivo", "autorizacao_acesso_id_local", c => c.Int(nullable: false));
            CreateIndex("dbo.Dispositivo", "autorizacao_acesso_id_local");
            // Both columns are non-nullable, so every Dispositivo row must point at an existing
            // AutorizacaoAcesso id_local.
            AddForeignKey("dbo.Dispositivo", "autorizacao_acesso_id_local", "dbo.AutorizacaoAcesso", "id_local");
        }
        
        public override void Down()
        {
            // The constraint goes before the index and column it relies on.
            DropForeignKey("dbo.Dispositivo", "autorizacao_acesso_id_local", "dbo.AutorizacaoAcesso");
            DropIndex("dbo.Dispositivo", new[] { "autorizacao_acesso_id_local" });
            DropColumn("dbo.Dispositivo", "autorizacao_acesso_id_local");
            DropColumn("dbo.Dispositivo", "autorizacao_acesso_id");
        }
    }
}
