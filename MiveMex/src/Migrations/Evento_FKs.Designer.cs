namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class Evento_FKs : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Evento_FKs));
        
        string IMigrationMetadata.Id
        {
            get { return "202204181319535_Evento_FKs"; }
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
