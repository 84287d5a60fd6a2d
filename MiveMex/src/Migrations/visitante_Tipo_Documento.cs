namespace MiveMex.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed class visitante_Tipo_Documento : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            AddColumn(
                "dbo.Condominio",
                "visitante_tipo_documento",
                c => c.String()
            );
            DropColumn("dbo.Condominio", "visitanteTipoDocumento");
        }
        
        public override void Down()
        {
            AddColumn(
                "dbo.Condominio",
                "visitanteTipoDocumento",
                c => c.String()
            );
            DropColumn("dbo.Condominio", "visitante_tipo_documento");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "202312111209433_visitante_Tipo_Documento"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(visitante_Tipo_Documento));
    }
}
