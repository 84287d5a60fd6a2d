namespace MiveMex.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed class visitanteTipoDocumento : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            AddColumn(
                "dbo.Condominio",
                "visitanteTipoDocumento",
                c => c.String()
            );
        }
        
        public override void Down()
        {
            DropColumn("dbo.Condominio", "visitanteTipoDocumento");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "202312111130426_visitanteTipoDocumento"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(visitanteTipoDocumento));
    }
}
