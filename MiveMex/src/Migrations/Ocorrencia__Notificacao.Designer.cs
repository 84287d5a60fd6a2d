namespace MiveMex.Migrations {
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class Ocorrencia__Notificacao : IMigrationMetadata {
        
        private readonly ResourceManager Resources = new ResourceManager(typeof(Ocorrencia__Notificacao));
        
        string IMigrationMetadata.Id {
            get { return "202404241452165_Ocorrencia__Notificacao"; }
        }
        
        string IMigrationMetadata.Source {
            get { return null; }
        }
        
        string IMigrationMetadata.Target {
            get { return Resources.GetString("Target"); }
        }
    }
}
