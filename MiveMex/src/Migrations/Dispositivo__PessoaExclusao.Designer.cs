namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class Dispositivo__PessoaExclusao : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Dispositivo__PessoaExclusao));
        
        string IMigrationMetadata.Id
        {
            get { return "202209221338251_Dispositivo__PessoaExclusao"; }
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
