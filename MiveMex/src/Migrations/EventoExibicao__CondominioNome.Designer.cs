namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class EventoExibicao__CondominioNome : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(EventoExibicao__CondominioNome));
        
        string IMigrationMetadata.Id
        {
            get { return "202410232100461_EventoExibicao__CondominioNome"; }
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
