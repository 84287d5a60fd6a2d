namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class ControleAcesso_Pessoa : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(ControleAcesso_Pessoa));
        
        string IMigrationMetadata.Id
        {
            get { return "202111011649405_ControleAcesso_Pessoa"; }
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
