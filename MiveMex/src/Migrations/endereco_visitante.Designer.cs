namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class endereco_visitante : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(endereco_visitante));
        
        string IMigrationMetadata.Id
        {
            get { return "202311241147240_endereco_visitante"; }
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
