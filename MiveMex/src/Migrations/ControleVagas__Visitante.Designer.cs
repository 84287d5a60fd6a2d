namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class ControleVagas__Visitante : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(ControleVagas__Visitante));
        
        string IMigrationMetadata.Id
        {
            get { return "202502051858491_ControleVagas__Visitante"; }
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
