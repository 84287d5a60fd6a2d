namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class client_cond : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            AddColumn(
                "dbo.Client",
                "cond",
                c => c.Int(nullable: false)
            );
        }
        
        public override void Down()
        {
            DropColumn("dbo.Client", "cond");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "202401121720458_client_cond"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(client_cond));
    }
}
