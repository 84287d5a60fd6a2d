namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class Merge__Galeria_Bravas : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Merge__Galeria_Bravas));
        
        string IMigrationMetadata.Id
        {
            get { return "202304171815537_Merge__Galeria_Bravas"; }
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
