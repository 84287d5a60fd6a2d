namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class MergePreCadastroVisitante : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(MergePreCadastroVisitante));
        
        string IMigrationMetadata.Id
        {
            get { return "202410291934051_MergePreCadastroVisitante"; }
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
