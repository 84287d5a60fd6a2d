namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class adicionado_tabela_de_encomenda : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(adicionado_tabela_de_encomenda));
        
        string IMigrationMetadata.Id
        {
            get { return "202608251500492_adicionado_tabela_de_encomenda"; }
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
