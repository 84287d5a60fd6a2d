namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class TotemTV2 : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(TotemTV2));
        
        public override void Up()
        {
            AddColumn("dbo.Unidade", "totem_liberacao_modo", c => c.Int());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Unidade", "totem_liberacao_modo");
        }
        
        string IMigrationMetadata.Id
        {
            get { return "202608242026467_TotemTV2"; }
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
