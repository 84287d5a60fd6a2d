namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class unique_Dispositivo_DispositivoModulo : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(unique_Dispositivo_DispositivoModulo));
        
        string IMigrationMetadata.Id
        {
            get { return "202311211335559_unique_Dispositivo_DispositivoModulo"; }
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
