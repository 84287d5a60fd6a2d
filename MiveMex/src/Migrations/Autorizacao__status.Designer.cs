namespace MiveMex.Migrations {
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class Autorizacao__status : IMigrationMetadata {
        
        private readonly ResourceManager Resources = new ResourceManager(typeof(Autorizacao__status));
        
        string IMigrationMetadata.Id {
            get { return "202405221637301_Autorizacao__status"; }
        }
        
        string IMigrationMetadata.Source {
            get { return null; }
        }
        
        string IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
    }
}
