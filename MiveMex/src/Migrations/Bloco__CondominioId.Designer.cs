namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class Bloco__CondominioId : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Bloco__CondominioId));
        
        string IMigrationMetadata.Id
        {
            get { return "202410251409348_Bloco__CondominioId"; }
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
