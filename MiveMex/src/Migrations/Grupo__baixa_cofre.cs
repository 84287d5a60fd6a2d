namespace MiveMex.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public partial class Grupo__baixa_cofre : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Grupo", "baixa_cofre", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Grupo", "baixa_cofre");
        }
    }
}
