/*
 * Adds two columns to dbo.Condominio and four nullable integer columns to dbo.ControleVagaLog,
 * with no keys or indexes. Down drops the same six columns in the reverse order, which returns the
 * schema to its earlier shape.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class ControleVagas__Visitante : DbMigration
    {
        public override void Up()
        {
            // Unlike the other five columns, this one is non-nullable and sets no default here, so
            // existing Condominio rows need a value when it is added.
            AddColumn("dbo.Condominio", "controle_vagas_ativacao", c => c.Int(nullable: false));
            AddColumn("dbo.Condominio", "controle_vagas_tipo_n", c => c.Int());
            AddColumn("dbo.ControleVagaLog", "ocupante_visitante_id_local", c => c.Int());
            AddColumn("dbo.ControleVagaLog", "ocupante_visitante_id", c => c.Int());
            AddColumn("dbo.ControleVagaLog", "ocupante_uso_visitante_id_local", c => c.Int());
            AddColumn("dbo.ControleVagaLog", "ocupante_uso_visitante_id", c => c.Int());
        }
        
        public override void Down()
        {
            DropColumn("dbo.ControleVagaLog", "ocupante_uso_visitante_id");
            DropColumn("dbo.ControleVagaLog", "ocupante_uso_visitante_id_local");
            DropColumn("dbo.ControleVagaLog", "ocupante_visitante_id");
            DropColumn("dbo.ControleVagaLog", "ocupante_visitante_id_local");
            DropColumn("dbo.Condominio", "controle_vagas_tipo_n");
            DropColumn("dbo.Condominio", "controle_vagas_ativacao");
        }
    }
}
