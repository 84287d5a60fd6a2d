namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class Ocorrencia_id_local : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Ocorrencia_id_local));
        
        string IMigrationMetadata.Id
        {
            get { return "202306261446152_Ocorrencia_id_local"; }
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
