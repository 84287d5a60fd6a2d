namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class zona_tempo_morador : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(zona_tempo_morador));
        
        string IMigrationMetadata.Id
        {
            get { return "202505091623088_zona_tempo_morador"; }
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
