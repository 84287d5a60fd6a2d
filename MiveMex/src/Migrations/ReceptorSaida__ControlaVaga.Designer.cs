namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class ReceptorSaida__ControlaVaga : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(ReceptorSaida__ControlaVaga));
        
        string IMigrationMetadata.Id
        {
            get { return "202408131425107_ReceptorSaida__ControlaVaga"; }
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
