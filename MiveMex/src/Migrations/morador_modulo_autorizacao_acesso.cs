namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed class morador_modulo_autorizacao_acesso : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            AddColumn(
                "dbo.MoradorModulo",
                "autorizacao_acesso_id", c => c.Int()
            );
            AddColumn(
                "dbo.MoradorModulo", 
                "autorizacao_acesso_id_local", c => c.Int()
            );
            CreateIndex(
                "dbo.MoradorModulo",
                "autorizacao_acesso_id_local"
            );
            AddForeignKey(
                "dbo.MoradorModulo",
                "autorizacao_acesso_id_local",
                "dbo.AutorizacaoAcesso",
                "id_local"
            );
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.MoradorModulo", "autorizacao_acesso_id_local", "dbo.AutorizacaoAcesso");
            DropIndex("dbo.MoradorModulo", new[] { "autorizacao_acesso_id_local" });
            DropColumn("dbo.MoradorModulo", "autorizacao_acesso_id_local");
            DropColumn("dbo.MoradorModulo", "autorizacao_acesso_id");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "202312131938066_morador_modulo_autorizacao_acesso"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(morador_modulo_autorizacao_acesso));
    }
}
