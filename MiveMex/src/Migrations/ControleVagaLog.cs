/*
 * Extends dbo.ControleVagaLog with six columns and a unique index on controle_vaga_log, and Down
 * undoes each step in reverse order.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ControleVagaLog : DbMigration
    {
        public override void Up()
        {
            // This column stays nullable, unlike the four non-null columns that follow, and the
            // unique index at the end covers it.
            AddColumn("dbo.ControleVagaLog", "controle_vaga_log", c => c.Int());
            AddColumn("dbo.ControleVagaLog", "receptor_saida_id", c => c.Int(nullable: false));
            AddColumn("dbo.ControleVagaLog", "unidade", c => c.Int(nullable: false));
            AddColumn("dbo.ControleVagaLog", "vagas_ocupadas", c => c.Int(nullable: false));
            AddColumn("dbo.ControleVagaLog", "descricao", c => c.String());
            AddColumn("dbo.ControleVagaLog", "sincronizado", c => c.Boolean(nullable: false));
            // The third argument, true, makes the index unique, so no two rows may share a
            // controle_vaga_log value.
            CreateIndex("dbo.ControleVagaLog", "controle_vaga_log", true);
        }
        
        public override void Down()
        {
            // The index is dropped first because the column it covers cannot be dropped while it
            // is still indexed.
            DropIndex("dbo.ControleVagaLog", new[] { "controle_vaga_log" });
            DropColumn("dbo.ControleVagaLog", "sincronizado");
            DropColumn("dbo.ControleVagaLog", "descricao");
            DropColumn("dbo.ControleVagaLog", "vagas_ocupadas");
            DropColumn("dbo.ControleVagaLog", "unidade");
            DropColumn("dbo.ControleVagaLog", "receptor_saida_id");
            DropColumn("dbo.ControleVagaLog", "controle_vaga_log");
        }
    }
}
