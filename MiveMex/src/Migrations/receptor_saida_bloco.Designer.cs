namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class receptor_saida_bloco : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(receptor_saida_bloco));
        
        string IMigrationMetadata.Id
        {
            get { return "202310031448221_receptor_saida_bloco"; }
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
