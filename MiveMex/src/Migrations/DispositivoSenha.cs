using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace MiveMex.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed class DispositivoSenha : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(DispositivoSenha));

        public override void Up()
        {
            AddColumn("dbo.Dispositivo", "senha", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Dispositivo", "senha");
        }

        string IMigrationMetadata.Id
        {
            get { return "202001091922287_DispositivoSenha"; }
        }

        string IMigrationMetadata.Source
        {
            get { return Resources.GetString("Source"); }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
