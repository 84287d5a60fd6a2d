namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed partial class alter_index_data_two : IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(alter_index_data_two));
        
        string IMigrationMetadata.Id
        {
            get { return "202307041646578_alter_index_data_two"; }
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
