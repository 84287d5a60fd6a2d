namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed partial class sincronismoEdicao : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(sincronismoEdicao));
        
        string IMigrationMetadata.Id
        {
            get { return "202405231357046_sincronismoEdicao"; }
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
