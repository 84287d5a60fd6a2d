namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class CondominioRelacionado__NomeCurto : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(CondominioRelacionado__NomeCurto));
        
        string IMigrationMetadata.Id
        {
            get { return "202410221748095_CondominioRelacionado__NomeCurto"; }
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
