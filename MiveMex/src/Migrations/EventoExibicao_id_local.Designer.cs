namespace MiveMex.Migrations {
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class EventoExibicao_id_local : IMigrationMetadata {
        
        private readonly ResourceManager Resources = new ResourceManager(typeof(EventoExibicao_id_local));
        
        string IMigrationMetadata.Id {
            get { return "202403131328456_EventoExibicao_id_local"; }
        }
        
        string IMigrationMetadata.Source {
            get { return null; }
        }
        
        string IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
    }
}
