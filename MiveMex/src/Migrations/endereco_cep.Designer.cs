namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class endereco_cep : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(endereco_cep));
        
        string IMigrationMetadata.Id
        {
            get { return "202311241157222_endereco_cep"; }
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
