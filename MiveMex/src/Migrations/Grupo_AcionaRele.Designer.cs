namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class Grupo_AcionaRele : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Grupo_AcionaRele));
        
        string IMigrationMetadata.Id
        {
            get { return "202305162032534_Grupo_AcionaRele"; }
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
