namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class identificaAcionamentoBotoeira : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(identificaAcionamentoBotoeira));
        
        string IMigrationMetadata.Id
        {
            get { return "202408291852164_identificaAcionamentoBotoeira"; }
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
