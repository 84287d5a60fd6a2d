namespace MiveMex.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class verDetalhesAdicionadoAPermissao : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(verDetalhesAdicionadoAPermissao));
        
        public override void Up()
        {
            AddColumn("dbo.Permissao", "ver_detalhe", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Permissao", "ver_detalhe");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "202609081834511_verDetalhesAdicionadoAPermissao"; }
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
