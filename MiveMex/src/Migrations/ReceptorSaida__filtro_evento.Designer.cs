namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class ReceptorSaida__filtro_evento : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(ReceptorSaida__filtro_evento));
        
        string IMigrationMetadata.Id
        {
            get { return "202501231645154_ReceptorSaida__filtro_evento"; }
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
