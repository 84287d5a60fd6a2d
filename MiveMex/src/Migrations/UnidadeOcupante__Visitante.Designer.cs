namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class UnidadeOcupante__Visitante : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(UnidadeOcupante__Visitante));
        
        string IMigrationMetadata.Id
        {
            get { return "202502031822185_UnidadeOcupante__Visitante"; }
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
