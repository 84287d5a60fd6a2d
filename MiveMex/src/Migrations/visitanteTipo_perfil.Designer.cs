namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class visitanteTipo_perfil : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(visitanteTipo_perfil));
        
        string IMigrationMetadata.Id
        {
            get { return "202311241420073_visitanteTipo_perfil"; }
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
