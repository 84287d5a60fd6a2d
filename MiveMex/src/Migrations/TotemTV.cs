/*
 * Adds three nullable columns for release date, person and entry to dbo.VisitanteDestino on
 * upgrade, and drops them on downgrade.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class TotemTV : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.VisitanteDestino", "liberacao_data", c => c.DateTime());
            AddColumn("dbo.VisitanteDestino", "liberacao_pessoa", c => c.Int());
            AddColumn("dbo.VisitanteDestino", "liberacao_entrada", c => c.Boolean());
        }
        
        public override void Down()
        {
            // Drops the columns in the reverse of the order Up adds them.
            DropColumn("dbo.VisitanteDestino", "liberacao_entrada");
            DropColumn("dbo.VisitanteDestino", "liberacao_pessoa");
            DropColumn("dbo.VisitanteDestino", "liberacao_data");
        }
    }
}
