using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace MiveMex.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed class ControleVagas1 : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(ControleVagas1));

        public override void Up()
        {
            AddColumn("dbo.Unidade", "vagas_ocupadas", c => c.Int(nullable: false));
            DropColumn("dbo.Unidade", "saldo_vagas");
        }
        
        public override void Down()
        {
            AddColumn("dbo.Unidade", "saldo_vagas", c => c.Int(nullable: false));
            DropColumn("dbo.Unidade", "vagas_ocupadas");
        }

        string IMigrationMetadata.Id
        {
            get { return "202005221336004_ControleVagas1"; }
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
