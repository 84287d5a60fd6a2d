namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class EventoExibicao__CondominioId : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(EventoExibicao__CondominioId));
        
        string IMigrationMetadata.Id
        {
            get { return "202405291730089_EventoExibicao__CondominioId"; }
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
