/*
 * Extends Modulo with timestamps, status fields and a sincronizado flag, and links Evento to
 * Receptor, ReceptorSaida and Morador rows through new foreign keys. Up adds the columns first,
 * then the indexes, then the keys, and finally marks existing events as synchronized. Down undoes
 * these steps in reverse.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Merge_ModulosEventos : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Modulo", "data_ultima_interacao", c => c.DateTime());
            AddColumn("dbo.Modulo", "data_ultimo_evento", c => c.DateTime());
            AddColumn("dbo.Modulo", "status", c => c.Int());
            AddColumn("dbo.Modulo", "status_mensagem", c => c.String());
            AddColumn("dbo.Modulo", "sincronizado", c => c.Boolean(nullable: false));
            AddColumn("dbo.Evento", "receptor_id", c => c.Int());
            AddColumn("dbo.Evento", "receptor_saida_id", c => c.Int());
            AddColumn("dbo.Evento", "morador_id", c => c.Int());
            AddColumn("dbo.Evento", "morador_id_local", c => c.Int());
            AddColumn("dbo.Evento", "sincronizado", c => c.Boolean(nullable: false));
            // Each column that gets a foreign key also gets its own index. morador_id stays a
            // plain integer with no index or key.
            CreateIndex("dbo.Evento", "receptor_id");
            CreateIndex("dbo.Evento", "receptor_saida_id");
            CreateIndex("dbo.Evento", "morador_id_local");
            // The referenced columns are named explicitly: id_local, receptor and receptor_saida.
            // Each must be a unique or primary key column in its table.
            AddForeignKey("dbo.Evento", "morador_id_local", "dbo.Morador", "id_local");
            AddForeignKey("dbo.Evento", "receptor_id", "dbo.Receptor", "receptor");
            AddForeignKey("dbo.Evento", "receptor_saida_id", "dbo.ReceptorSaida", "receptor_saida");
            // This runs last, after sincronizado exists, so every event already stored counts as
            // synchronized. The raw SQL quotes the table name and uses a true literal.
            Sql("UPDATE dbo.\"Evento\" SET sincronizado = true;");
        }
        
        /// <summary>
        /// Drops the keys before their indexes and columns. The UPDATE needs no undo because its
        /// column is removed.
        /// </summary>
        public override void Down()
        {
            DropForeignKey("dbo.Evento", "receptor_saida_id", "dbo.ReceptorSaida");
            DropForeignKey("dbo.Evento", "receptor_id", "dbo.Receptor");
            DropForeignKey("dbo.Evento", "morador_id_local", "dbo.Morador");
            DropIndex("dbo.Evento", new[] { "morador_id_local" });
            DropIndex("dbo.Evento", new[] { "receptor_saida_id" });
            DropIndex("dbo.Evento", new[] { "receptor_id" });
            DropColumn("dbo.Evento", "sincronizado");
            DropColumn("dbo.Evento", "morador_id_local");
            DropColumn("dbo.Evento", "morador_id");
            DropColumn("dbo.Evento", "receptor_saida_id");
            DropColumn("dbo.Evento", "receptor_id");
            DropColumn("dbo.Modulo", "sincronizado");
            DropColumn("dbo.Modulo", "status_mensagem");
            DropColumn("dbo.Modulo", "status");
            DropColumn("dbo.Modulo", "data_ultimo_evento");
            DropColumn("dbo.Modulo", "data_ultima_interacao");
        }
    }
}
