namespace MiveMex.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed class Condominio__SignalR : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            AddColumn(
                "dbo.Condominio",
                "signalr_web", c => c.Boolean(nullable: false)
            );
        }
        
        public override void Down()
        {
            DropColumn("dbo.Condominio", "signalr_web");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "202312061458292_Condominio__SignalR"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(Condominio__SignalR));
    }
}
