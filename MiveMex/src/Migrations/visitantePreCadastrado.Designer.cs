namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class visitantePreCadastrado : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(visitantePreCadastrado));
        
        string IMigrationMetadata.Id
        {
            get { return "202410161257104_visitantePreCadastrado"; }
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
