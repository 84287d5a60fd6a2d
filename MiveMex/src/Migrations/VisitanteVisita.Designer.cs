namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class VisitanteVisita : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(VisitanteVisita));
        
        string IMigrationMetadata.Id
        {
            get { return "202301051908508_VisitanteVisita"; }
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
