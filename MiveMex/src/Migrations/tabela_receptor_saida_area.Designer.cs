namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class tabela_receptor_saida_area : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(tabela_receptor_saida_area));
        
        string IMigrationMetadata.Id
        {
            get { return "202503031805389_tabela_receptor_saida_area"; }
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
