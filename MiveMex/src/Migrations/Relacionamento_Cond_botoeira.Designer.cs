namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class Relacionamento_Cond_botoeira : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Relacionamento_Cond_botoeira));
        
        string IMigrationMetadata.Id
        {
            get { return "202406211928579_Relacionamento_Cond_botoeira"; }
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
