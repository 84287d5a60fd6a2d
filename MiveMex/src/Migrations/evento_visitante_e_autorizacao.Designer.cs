namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class evento_visitante_e_autorizacao : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(evento_visitante_e_autorizacao));
        
        string IMigrationMetadata.Id
        {
            get { return "202504111319442_evento_visitante_e_autorizacao"; }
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
