using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace MiveMex.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed class ReceptorSaida__Acionamento : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(ReceptorSaida__Acionamento));

        public override void Up()
        {
            AddColumn("dbo.ReceptorSaida", "receptor_saida_acionamento_id", c => c.Int());
            CreateIndex("dbo.ReceptorSaida", "receptor_saida_acionamento_id");
            AddForeignKey("dbo.ReceptorSaida", "receptor_saida_acionamento_id", "dbo.ReceptorSaida", "receptor_saida");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.ReceptorSaida", "receptor_saida_acionamento_id", "dbo.ReceptorSaida");
            DropIndex("dbo.ReceptorSaida", new[] { "receptor_saida_acionamento_id" });
            DropColumn("dbo.ReceptorSaida", "receptor_saida_acionamento_id");
        }

        string IMigrationMetadata.Id
        {
            get { return "202007061920181_ReceptorSaida__Acionamento"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
