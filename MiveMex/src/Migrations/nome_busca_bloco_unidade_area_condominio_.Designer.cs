namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class nome_busca_bloco_unidade_area_condominio_ : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(nome_busca_bloco_unidade_area_condominio_));
        
        string IMigrationMetadata.Id
        {
            get { return "202408141132154_nome_busca_bloco_unidade_area_condominio_"; }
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
