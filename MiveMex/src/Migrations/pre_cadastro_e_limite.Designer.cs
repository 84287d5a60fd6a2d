namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class pre_cadastro_e_limite : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(pre_cadastro_e_limite));
        
        string IMigrationMetadata.Id
        {
            get { return "202410291303014_pre_cadastro_e_limite"; }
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
