namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class Permissoes : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Permissoes));
        
        string IMigrationMetadata.Id
        {
            get { return "202212211918374_Permissoes"; }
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
