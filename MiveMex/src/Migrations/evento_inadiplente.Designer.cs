namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class evento_inadiplente : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(evento_inadiplente));
        
        string IMigrationMetadata.Id
        {
            get { return "202310051425065_evento_inadiplente"; }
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
