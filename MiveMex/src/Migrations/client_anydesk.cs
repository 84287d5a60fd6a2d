namespace MiveMex.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class client_anydesk : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            AddColumn(
                "dbo.Client",
                "dt_hora",
                c => c.DateTime(nullable: false)
            );
            AddColumn(
                "dbo.Client", 
                "anydesk", 
                c => c.String()
            );
        }
        
        public override void Down()
        {
            DropColumn("dbo.Client", "anydesk");
            DropColumn("dbo.Client", "dt_hora");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "202401121253362_client_anydesk"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(client_anydesk));
    }
}
