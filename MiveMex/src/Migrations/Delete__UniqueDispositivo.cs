namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed class Delete__UniqueDispositivo : DbMigration, IMigrationMetadata
    {
        public override void Up()
        {
            DropIndex("dbo.Dispositivo", "IX_tipo_serial");
            CreateIndex("dbo.Dispositivo", "tipo_id");
        }
        
        public override void Down()
        {
            DropIndex("dbo.Dispositivo", new[] { "tipo_id" });
            CreateIndex("dbo.Dispositivo", new[] { "tipo_id", "serial" }, unique: true, name: "IX_tipo_serial");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "202311291216382_Delete__UniqueDispositivo"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        private readonly System.Resources.ResourceManager Resources = new System.Resources.ResourceManager(typeof(Delete__UniqueDispositivo));
    }
}
