namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class Condominio__QrCodeCript : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Condominio__QrCodeCript));
        
        string IMigrationMetadata.Id
        {
            get { return "202304171708411_Condominio__QrCodeCript"; }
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
