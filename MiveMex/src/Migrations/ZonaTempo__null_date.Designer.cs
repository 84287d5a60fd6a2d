namespace MiveMex.Migrations {
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class ZonaTempo__null_date : IMigrationMetadata {
        
        private readonly ResourceManager Resources = new ResourceManager(typeof(ZonaTempo__null_date));
        
        string IMigrationMetadata.Id {
            get { return "202405201456201_ZonaTempo__null_date"; }
        }
        
        string IMigrationMetadata.Source {
            get { return null; }
        }
        
        string IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
    }
}
