namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class Grupo__baixa_cofre : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Grupo__baixa_cofre));
        
        string IMigrationMetadata.Id
        {
            get { return "202301191401035_Grupo__baixa_cofre"; }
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
