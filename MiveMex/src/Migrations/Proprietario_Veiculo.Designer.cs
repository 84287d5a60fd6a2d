namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class Proprietario_Veiculo : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Proprietario_Veiculo));
        
        string IMigrationMetadata.Id
        {
            get { return "202009021439501_Proprietario_Veiculo"; }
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
