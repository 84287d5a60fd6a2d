namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class Modulo_ReceptorSaidaImpressao : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Modulo_ReceptorSaidaImpressao));
        
        string IMigrationMetadata.Id
        {
            get { return "202010211939225_Modulo_ReceptorSaidaImpressao"; }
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
