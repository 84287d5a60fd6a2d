/*
 * Adds a nullable cond_pai column to Condominio and a non-nullable condominio_id column to ten
 * tables, from AutorizacaoAcesso through Grupo. Each column is added before the UPDATE that fills
 * it, since that UPDATE writes into it. Most tables are backfilled with the value from a single
 * Condominio row. Pessoa is split on oculto, and Grupo copies from a temporary cond column that is
 * dropped at the end. Down drops every added column, recreating and filling Grupo.cond first.
 */
using System.Data.Entity;
using System.Data.Entity.Migrations;

namespace MiveMex.Migrations
{
    public partial class RelacaoCondominio : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Condominio", "cond_pai", c => c.Int());
            AddColumn("dbo.AutorizacaoAcesso", "condominio_id", c => c.Int(nullable: false));

            // The subquery takes whichever Condominio row the database returns first, since LIMIT
            // 1 has no ORDER BY. On an empty Condominio table it yields NULL, which the
            // non-nullable column rejects.
            Sql("UPDATE dbo.\"AutorizacaoAcesso\" SET condominio_id = (SELECT condominio FROM dbo.\"Condominio\" LIMIT 1)");


            AddColumn("dbo.Morador", "condominio_id", c => c.Int(nullable: false));

            Sql("UPDATE dbo.\"Morador\" SET condominio_id = (SELECT condominio FROM dbo.\"Condominio\" LIMIT 1)");


            AddColumn("dbo.Pessoa", "condominio_id", c => c.Int(nullable: false));

            // Rows with oculto = false get the same first-row Condominio value, while rows with
            // oculto = true are set to the fixed value 12 on the next line.
            Sql("UPDATE dbo.\"Pessoa\" SET condominio_id = (SELECT condominio FROM dbo.\"Condominio\" LIMIT 1) where oculto = false");
            Sql("UPDATE dbo.\"Pessoa\" SET condominio_id = 12 where oculto = true");


            AddColumn("dbo.Veiculo", "condominio_id", c => c.Int(nullable: false));

            Sql("UPDATE dbo.\"Veiculo\" SET condominio_id = (SELECT condominio FROM dbo.\"Condominio\" LIMIT 1)");


            AddColumn("dbo.Visitante", "condominio_id", c => c.Int(nullable: false));

            Sql("UPDATE dbo.\"Visitante\" SET condominio_id = (SELECT condominio FROM dbo.\"Condominio\" LIMIT 1)");


            AddColumn("dbo.Modulo", "condominio_id", c => c.Int(nullable: false));

            Sql("UPDATE dbo.\"Modulo\" SET condominio_id = (SELECT condominio FROM dbo.\"Condominio\" LIMIT 1)");


            AddColumn("dbo.Dispositivo", "condominio_id", c => c.Int(nullable: false));

            Sql("UPDATE dbo.\"Dispositivo\" SET condominio_id = (SELECT condominio FROM dbo.\"Condominio\" LIMIT 1)");


            AddColumn("dbo.MoradorModulo", "condominio_id", c => c.Int(nullable: false));

            Sql("UPDATE dbo.\"MoradorModulo\" SET condominio_id = (SELECT condominio FROM dbo.\"Condominio\" LIMIT 1)");


            AddColumn("dbo.ZonaTempo", "condominio_id", c => c.Int(nullable: false));

            Sql("UPDATE dbo.\"ZonaTempo\" SET condominio_id = (SELECT condominio FROM dbo.\"Condominio\" LIMIT 1)");


            AddColumn("dbo.Grupo", "condominio_id", c => c.Int(nullable: false));
            // cond is added as a new nullable column and removed again once its values are copied
            // into condominio_id.
            AddColumn("dbo.Grupo", "cond", c => c.Int());

            Sql("UPDATE dbo.\"Grupo\" SET condominio_id = cond");


            DropColumn("dbo.Grupo", "cond");
        }
        
        /// <summary>
        /// Restores the Grupo.cond column and copies its values back from condominio_id.
        /// </summary>
        public override void Down()
        {
            AddColumn("dbo.Grupo", "cond", c => c.Int(nullable: false));
            // The copy runs before Grupo.condominio_id is dropped below; in the reverse order the
            // values would already be gone.
            Sql("UPDATE dbo.\"Grupo\" SET cond = condominio_id");
            DropColumn("dbo.ZonaTempo", "condominio_id");
            DropColumn("dbo.MoradorModulo", "condominio_id");
            DropColumn("dbo.Grupo", "condominio_id");
            DropColumn("dbo.Dispositivo", "condominio_id");
            DropColumn("dbo.Modulo", "condominio_id");
            DropColumn("dbo.Visitante", "condominio_id");
            DropColumn("dbo.Veiculo", "condominio_id");
            DropColumn("dbo.Pessoa", "condominio_id");
            DropColumn("dbo.Morador", "condominio_id");
            DropColumn("dbo.AutorizacaoAcesso", "condominio_id");
            DropColumn("dbo.Condominio", "cond_pai");
        }
    }
}
