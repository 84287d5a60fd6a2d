namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed class ControleVagas : DbMigration, IMigrationMetadata
    {
        private readonly global::System.Resources.ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(ControleVagas));
        
        string IMigrationMetadata.Id
        {
            get { return "202005182042325_ControleVagas"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        public override void Up()
        {
            CreateTable(
                "dbo.ControleVagaLog",
                c => new
                    {
                        id_local = c.Int(nullable: false, identity: true),
                        id = c.Int(),
                        unidade_id = c.Int(),
                        dispositivo_id_local = c.Int(nullable: false),
                        data_hora = c.DateTime(),
                        sincronizado = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.id_local)
                .ForeignKey("dbo.Dispositivo", t => t.dispositivo_id_local)
                .Index(t => t.dispositivo_id_local);
            
            AddColumn("dbo.Unidade", "total_vagas", c => c.Int(nullable: false));
            AddColumn("dbo.Unidade", "saldo_vagas", c => c.Int(nullable: false));
            AddColumn("dbo.Condominio", "controle_vagas_ativo", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.ControleVagaLog", "dispositivo_id_local", "dbo.Dispositivo");
            DropIndex("dbo.ControleVagaLog", new[] { "dispositivo_id_local" });
            DropColumn("dbo.Condominio", "controle_vagas_ativo");
            DropColumn("dbo.Unidade", "saldo_vagas");
            DropColumn("dbo.Unidade", "total_vagas");
            DropTable("dbo.ControleVagaLog");
        }
    }
}
