namespace MiveMex.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public partial class Permissoes : DbMigration
    {
        public override void Up()
        {
            CreateTable(
                "dbo.Permissao",
                c => new
                    {
                        id_local = c.Int(nullable: false, identity: true),
                        id_usu = c.Int(nullable: false),
                        des_local = c.String(),
                        id_loc_acesso = c.Int(nullable: false),
                        des_loc_acesso = c.String(),
                        isMorador = c.Boolean(nullable: false),
                        isPorteiro = c.Boolean(nullable: false),
                        isGerenciador = c.Boolean(nullable: false),
                        isAdmin = c.Boolean(nullable: false),
                        dtRegistroEnvio = c.DateTime(),
                        dt_hrs_upd = c.DateTime(),
                    })
                .PrimaryKey(t => t.id_local);
            
        }
        
        public override void Down()
        {
            DropTable("dbo.Permissao");
        }
    }
}
