namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class VisitanteTipo_IdIntegracao : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(VisitanteTipo_IdIntegracao));
        
        string IMigrationMetadata.Id
        {
            get { return "202211292117164_VisitanteTipo_IdIntegracao"; }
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
