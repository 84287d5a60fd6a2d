namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class adicionado_modulo_camera_botoeira : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(adicionado_modulo_camera_botoeira));
        
        string IMigrationMetadata.Id
        {
            get { return "202608251333498_adicionado_modulo_camera_botoeira"; }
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
