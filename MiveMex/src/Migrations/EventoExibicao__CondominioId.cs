namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class EventoExibicao__CondominioId : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.EventoExibicao", "CondominioId", c => c.Int(nullable: false));
            // Each existing event gets its module's condominium, as new events do; 0 when the
            // module is unknown.
            Sql("UPDATE dbo.\"EventoExibicao\" e SET \"CondominioId\" = COALESCE((SELECT m.condominio_id FROM dbo.\"Modulo\" m WHERE m.modulo = e.\"Modulo\"), 0)");
        }
        
        public override void Down()
        {
            DropColumn("dbo.EventoExibicao", "CondominioId");
        }
    }
}
