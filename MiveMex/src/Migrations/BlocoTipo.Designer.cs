namespace MiveMex.Migrations {
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class BlocoTipo : IMigrationMetadata {
        
        private readonly ResourceManager Resources = new ResourceManager(typeof(BlocoTipo));
        
        string IMigrationMetadata.Id {
            get { return "202404181310091_BlocoTipo"; }
        }
        
        string IMigrationMetadata.Source {
            get { return null; }
        }
        
        string IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
    }
}
