namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class MoradorAcionadorEvento : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(MoradorAcionadorEvento));
        
        string IMigrationMetadata.Id
        {
            get { return "202408301238055_MoradorAcionadorEvento"; }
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
