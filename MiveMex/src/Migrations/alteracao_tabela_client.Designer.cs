namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class alteracao_tabela_client : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(alteracao_tabela_client));
        
        string IMigrationMetadata.Id
        {
            get { return "202308161355530_alteracao_tabela_client"; }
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
