namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class Bloco_condominio : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Bloco_condominio));
        
        string IMigrationMetadata.Id
        {
            get { return "202212091226593_Bloco_condominio"; }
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
