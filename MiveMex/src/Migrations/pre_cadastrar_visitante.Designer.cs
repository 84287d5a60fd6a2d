namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class pre_cadastrar_visitante : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(pre_cadastrar_visitante));
        
        string IMigrationMetadata.Id
        {
            get { return "202410221900148_pre_cadastrar_visitante"; }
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
