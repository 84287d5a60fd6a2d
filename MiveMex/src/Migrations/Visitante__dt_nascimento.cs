namespace MiveMex.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed class Visitante__dt_nascimento : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            AddColumn(
                "dbo.Visitante",
                "dt_nascimento",
                c => c.DateTime()
            );
        }
        
        public override void Down()
        {
            DropColumn("dbo.Visitante", "dt_nascimento");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "202311242349345_Visitante__dt_nascimento"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(Visitante__dt_nascimento));
    }
}
