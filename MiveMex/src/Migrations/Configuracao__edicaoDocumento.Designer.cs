namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class Configuracao__edicaoDocumento : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Configuracao__edicaoDocumento));
        
        string IMigrationMetadata.Id
        {
            get { return "202307281816309_Configuracao__edicaoDocumento"; }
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
