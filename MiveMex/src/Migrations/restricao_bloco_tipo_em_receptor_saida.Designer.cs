namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class restricao_bloco_tipo_em_receptor_saida : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(restricao_bloco_tipo_em_receptor_saida));
        
        string IMigrationMetadata.Id
        {
            get { return "202409191714264_restricao_bloco_tipo_em_receptor_saida"; }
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
