namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed class BotaoVirtual__Evento_Chave : DbMigration, IMigrationMetadata
    {
        private readonly global::System.Resources.ResourceManager Resources = new global::System.Resources.ResourceManager(typeof(BotaoVirtual__Evento_Chave));
        
        string IMigrationMetadata.Id
        {
            get { return "202003271826322_BotaoVirtual__Evento_Chave"; }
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
                "dbo.BotaoVirtual",
                c => new
                    {
                        botao = c.Int(nullable: false),
                        descricao = c.String(),
                        acao = c.Int(nullable: false),
                        receptor_saida_id = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.botao)
                .ForeignKey("dbo.ReceptorSaida", t => t.receptor_saida_id, cascadeDelete: true)
                .Index(t => t.receptor_saida_id);
            
            AddColumn("dbo.Evento", "chave", c => c.String());
            AlterColumn("dbo.Evento", "tipo", c => c.Int());
            AlterColumn("dbo.Evento", "modulo", c => c.Int());
            AlterColumn("dbo.Evento", "receptor", c => c.Int());
            AlterColumn("dbo.Evento", "saida", c => c.Int());
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.BotaoVirtual", "receptor_saida_id", "dbo.ReceptorSaida");
            DropIndex("dbo.BotaoVirtual", new[] { "receptor_saida_id" });
            AlterColumn("dbo.Evento", "saida", c => c.Int(nullable: false));
            AlterColumn("dbo.Evento", "receptor", c => c.Int(nullable: false));
            AlterColumn("dbo.Evento", "modulo", c => c.Int(nullable: false));
            AlterColumn("dbo.Evento", "tipo", c => c.Int(nullable: false));
            DropColumn("dbo.Evento", "chave");
            DropTable("dbo.BotaoVirtual");
        }
    }
}
