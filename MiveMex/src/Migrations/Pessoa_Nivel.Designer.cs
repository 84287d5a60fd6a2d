namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class Pessoa_Nivel : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Pessoa_Nivel));
        
        string IMigrationMetadata.Id
        {
            get { return "202210191653049_Pessoa_Nivel"; }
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
