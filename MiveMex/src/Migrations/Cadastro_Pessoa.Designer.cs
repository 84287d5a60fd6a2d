namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class Cadastro_Pessoa : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Cadastro_Pessoa));
        
        string IMigrationMetadata.Id
        {
            get { return "202111011925381_Cadastro_Pessoa"; }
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
