/*
 * Creates the Galeria table, which holds a binary image that can point to a Morador, a Visitante
 * or an AutorizacaoAcesso, and removes the table on Down.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Galeria : DbMigration
    {
        public override void Up()
        {
            // id_local is an auto-incremented key; the three link columns are nullable, so a row
            // may reference any, all or none of them, and each gets its own index.
            CreateTable(
                "dbo.Galeria",
                c => new
                    {
                        id_local = c.Int(nullable: false, identity: true),
                        morador_id_local = c.Int(),
                        visitante_id_local = c.Int(),
                        autorizacao_acesso_id_local = c.Int(),
                        imagem = c.Binary(),
                    })
                .PrimaryKey(t => t.id_local)
                .ForeignKey("dbo.AutorizacaoAcesso", t => t.autorizacao_acesso_id_local)
                .ForeignKey("dbo.Morador", t => t.morador_id_local)
                .ForeignKey("dbo.Visitante", t => t.visitante_id_local)
                .Index(t => t.morador_id_local)
                .Index(t => t.visitante_id_local)
                .Index(t => t.autorizacao_acesso_id_local);
            
        }
        
        public override void Down()
        {
            // Foreign keys are dropped first, then indexes, then the table, undoing Up in reverse.
            DropForeignKey("dbo.Galeria", "visitante_id_local", "dbo.Visitante");
            DropForeignKey("dbo.Galeria", "morador_id_local", "dbo.Morador");
            DropForeignKey("dbo.Galeria", "autorizacao_acesso_id_local", "dbo.AutorizacaoAcesso");
            DropIndex("dbo.Galeria", new[] { "autorizacao_acesso_id_local" });
            DropIndex("dbo.Galeria", new[] { "visitante_id_local" });
            DropIndex("dbo.Galeria", new[] { "morador_id_local" });
            DropTable("dbo.Galeria");
        }
    }
}
