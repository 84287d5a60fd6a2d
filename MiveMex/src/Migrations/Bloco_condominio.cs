namespace MiveMex.Migrations
{
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public partial class Bloco_condominio : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Bloco", "condominio", c => c.Int());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Bloco", "condominio");
        }
    }
}
