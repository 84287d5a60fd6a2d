/*
 * Adds three nullable columns: a string agrupador_tipo on dbo.Area, and a boolean emprestimo on
 * both dbo.ReceptorSaida and dbo.Evento. Down removes all three.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Emprestimo : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Area", "agrupador_tipo", c => c.String());
            AddColumn("dbo.ReceptorSaida", "emprestimo", c => c.Boolean());
            AddColumn("dbo.Evento", "emprestimo", c => c.Boolean());
        }
        
        public override void Down()
        {
            // Drops the columns in the reverse order that Up added them.
            DropColumn("dbo.Evento", "emprestimo");
            DropColumn("dbo.ReceptorSaida", "emprestimo");
            DropColumn("dbo.Area", "agrupador_tipo");
        }
    }
}
