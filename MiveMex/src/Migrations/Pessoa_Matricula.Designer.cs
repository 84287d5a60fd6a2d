namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class Pessoa_Matricula : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Pessoa_Matricula));
        
        string IMigrationMetadata.Id
        {
            get { return "202204181653230_Pessoa_Matricula"; }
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
