namespace MiveMex.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class gravacao_em_receptor_saida : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(gravacao_em_receptor_saida));
        
        public override void Up()
        {
            AddColumn("dbo.ReceptorSaida", "gravacao", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.ReceptorSaida", "gravacao");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "202609171244555_gravacao_em_receptor_saida"; }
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
