namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class Galeria_Nome : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Galeria_Nome));
        
        string IMigrationMetadata.Id
        {
            get { return "202304191743333_Galeria_Nome"; }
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
