namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class AutorizacaoVeiculo : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(AutorizacaoVeiculo));
        
        string IMigrationMetadata.Id
        {
            get { return "202209231432302_AutorizacaoVeiculo"; }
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
