/*
 * Reshapes the parking-slot schema using Entity Framework 6 migrations. Up replaces the slot
 * counters on Unidade and ControleVagaLog with a new UnidadeOcupante table that links units to
 * occupants, and it adds new columns to the log and unit tables. Down undoes these steps in
 * reverse order. The class is partial and is joined with a metadata half that supplies the
 * migration Id and the target model, which is read from resources.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ControleVagas3 : DbMigration
    {
        public override void Up()
        {
            // Only the foreign key and the index on dispositivo_id_local are removed; the column
            // itself stays on ControleVagaLog, and Down attaches them to it again.
            this.DropForeignKey("dbo.ControleVagaLog", "dispositivo_id_local", "dbo.Dispositivo");
            this.DropIndex("dbo.ControleVagaLog", new[] { "dispositivo_id_local" });
            // Deleting a Unidade row cascades to its UnidadeOcupante rows. The link to Morador is
            // nullable and has no cascade, so a Morador that is still referenced blocks its own
            // deletion.
            this.CreateTable(
                "dbo.UnidadeOcupante",
                c => new
                    {
                        id_local = c.Int(nullable: false, identity: true),
                        id = c.Int(),
                        unidade_id = c.Int(nullable: false),
                        ocupante_id_local = c.Int(),
                        unidade_ocupante = c.Int(),
                        dt_inicio = c.DateTime(),
                        dt_fim = c.DateTime(),
                        dt_insert = c.DateTime(nullable: false),
                        dt_atualizacao = c.DateTime(),
                        ativo = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.id_local)
                .ForeignKey("dbo.Morador", t => t.ocupante_id_local)
                .ForeignKey("dbo.Unidade", t => t.unidade_id, cascadeDelete: true)
                .Index(t => t.unidade_ocupante, unique: true)
                .Index(t => t.unidade_id)
                .Index(t => t.ocupante_id_local);
            
            this.AddColumn("dbo.Unidade", "unidade_pai", c => c.Int());
            this.AddColumn("dbo.Unidade", "unidade_locadora", c => c.Int());
            this.AddColumn("dbo.ReceptorSaida", "marca_acesso", c => c.Boolean(nullable: false));
            this.AddColumn("dbo.ControleVagaLog", "vaga_utilizada", c => c.Int());
            this.AddColumn("dbo.ControleVagaLog", "ocupante_id_local", c => c.Int());
            this.AddColumn("dbo.ControleVagaLog", "ocupante_id", c => c.Int());
            this.AddColumn("dbo.ControleVagaLog", "ocupante_uso_id_local", c => c.Int());
            this.AddColumn("dbo.ControleVagaLog", "ocupante_uso_id", c => c.Int());
            this.AddColumn("dbo.ControleVagaLog", "dt_registro", c => c.DateTime(nullable: false));
            // The counter columns are dropped only after the new columns exist. Their values are
            // lost here.
            DropColumn("dbo.Unidade", "total_vagas");
            DropColumn("dbo.Unidade", "vagas_ocupadas");
            DropColumn("dbo.ControleVagaLog", "dt_insert");
            DropColumn("dbo.ControleVagaLog", "vagas_ocupadas");
        }
        
        public override void Down()
        {
            // Re-creates the dropped counters as empty columns; their former values are not
            // brought back, and the two Int columns are non-nullable.
            AddColumn("dbo.ControleVagaLog", "vagas_ocupadas", c => c.Int(nullable: false));
            AddColumn("dbo.ControleVagaLog", "dt_insert", c => c.DateTime());
            AddColumn("dbo.Unidade", "vagas_ocupadas", c => c.Int(nullable: false));
            AddColumn("dbo.Unidade", "total_vagas", c => c.Int(nullable: false));
            // The table's foreign keys and indexes are removed before the table itself is dropped
            // below.
            DropForeignKey("dbo.UnidadeOcupante", "unidade_id", "dbo.Unidade");
            DropForeignKey("dbo.UnidadeOcupante", "ocupante_id_local", "dbo.Morador");
            DropIndex("dbo.UnidadeOcupante", new[] { "ocupante_id_local" });
            DropIndex("dbo.UnidadeOcupante", new[] { "unidade_id" });
            DropIndex("dbo.UnidadeOcupante", new[] { "unidade_ocupante" });
            DropColumn("dbo.ControleVagaLog", "dt_registro");
            DropColumn("dbo.ControleVagaLog", "ocupante_uso_id");
            DropColumn("dbo.ControleVagaLog", "ocupante_uso_id_local");
            DropColumn("dbo.ControleVagaLog", "ocupante_id");
            DropColumn("dbo.ControleVagaLog", "ocupante_id_local");
            DropColumn("dbo.ControleVagaLog", "vaga_utilizada");
            DropColumn("dbo.ReceptorSaida", "marca_acesso");
            DropColumn("dbo.Unidade", "unidade_locadora");
            DropColumn("dbo.Unidade", "unidade_pai");
            DropTable("dbo.UnidadeOcupante");
            // The index is re-created before the foreign key, which is the reverse of Up, where
            // the key was dropped before the index.
            CreateIndex("dbo.ControleVagaLog", "dispositivo_id_local");
            AddForeignKey("dbo.ControleVagaLog", "dispositivo_id_local", "dbo.Dispositivo", "id_local");
        }
    }
}
