using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace MiveMex.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed class ControleVagas2 : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(ControleVagas2));

        public override void Up()
        {
            AddColumn("dbo.Unidade", "dt_update", c => c.DateTime());
            AddColumn("dbo.Unidade", "sincronizado", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Unidade", "sincronizado");
            DropColumn("dbo.Unidade", "dt_update");
        }

        string IMigrationMetadata.Id
        {
            get { return "202005221928124_ControleVagas2"; }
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
