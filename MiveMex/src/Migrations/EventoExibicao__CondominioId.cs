namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class EventoExibicao__CondominioId : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.EventoExibicao", "CondominioId", c => c.Int(nullable: false));
            // Every existing event gets the same condominium. Without ORDER BY the row is
            // unspecified, and with no condominiums the null violates NOT NULL.
            Sql("UPDATE dbo.\"EventoExibicao\" SET \"CondominioId\" = (SELECT condominio FROM dbo.\"Condominio\" LIMIT 1)");
        }
        
        public override void Down()
        {
            DropColumn("dbo.EventoExibicao", "CondominioId");
        }
    }
}
