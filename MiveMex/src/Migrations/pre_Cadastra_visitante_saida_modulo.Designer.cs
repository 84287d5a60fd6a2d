namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class pre_Cadastra_visitante_saida_modulo : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(pre_Cadastra_visitante_saida_modulo));
        
        string IMigrationMetadata.Id
        {
            get { return "202501161732060_pre_Cadastra_visitante_saida_modulo"; }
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
