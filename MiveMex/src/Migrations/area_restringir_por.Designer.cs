namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class area_restringir_por : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(area_restringir_por));
        
        string IMigrationMetadata.Id
        {
            get { return "202504032027504_area_restringir_por"; }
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
