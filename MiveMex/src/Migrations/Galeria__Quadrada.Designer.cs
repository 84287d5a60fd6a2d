namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class Galeria__Quadrada : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Galeria__Quadrada));
        
        string IMigrationMetadata.Id
        {
            get { return "202309191638002_Galeria__Quadrada"; }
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
