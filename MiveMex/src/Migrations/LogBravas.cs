/*
 * Creates dbo.LogBravas with an identity key, pessoa and date columns, a permissao_liberacao flag
 * and an optional reference to dbo.DispositivoModulo; Down removes everything it adds.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class LogBravas : DbMigration
    {
        public override void Up()
        {
            // dispositivo_modulo_id_local is the only nullable integer, so rows need no module; it
            // gets a foreign key to dbo.DispositivoModulo and its own index.
            CreateTable(
                "dbo.LogBravas",
                c => new
                    {
                        id_local = c.Int(nullable: false, identity: true),
                        pessoa_id = c.String(maxLength: 100),
                        pessoa_tipo = c.Int(nullable: false),
                        pessoa_origem = c.Int(nullable: false),
                        entrada_data = c.DateTime(nullable: false),
                        saida_data = c.DateTime(nullable: false),
                        permissao_liberacao = c.Boolean(nullable: false),
                        dispositivo_modulo_id_local = c.Int(),
                    })
                .PrimaryKey(t => t.id_local)
                .ForeignKey("dbo.DispositivoModulo", t => t.dispositivo_modulo_id_local)
                .Index(t => t.dispositivo_modulo_id_local);
            
        }
        
        public override void Down()
        {
            // Steps undo Up in reverse order: foreign key, then index, then the table.
            DropForeignKey("dbo.LogBravas", "dispositivo_modulo_id_local", "dbo.DispositivoModulo");
            DropIndex("dbo.LogBravas", new[] { "dispositivo_modulo_id_local" });
            DropTable("dbo.LogBravas");
        }
    }
}
