namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class VistanteDestino__liberacao_status : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(VistanteDestino__liberacao_status));
        
        string IMigrationMetadata.Id
        {
            get { return "202607211947273_VistanteDestino__liberacao_status"; }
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
