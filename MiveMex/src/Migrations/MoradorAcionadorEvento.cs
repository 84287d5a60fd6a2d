/*
 * Migration adding two nullable int columns to dbo.Evento and dropping them again on rollback.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class MoradorAcionadorEvento : DbMigration
    {
        public override void Up()
        {
            // c.Int() is nullable, so existing rows get null, and no foreign key is declared.
            AddColumn("dbo.Evento", "morador_acionador_id", c => c.Int());
            AddColumn("dbo.Evento", "morador_acionador_id_local", c => c.Int());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Evento", "morador_acionador_id_local");
            DropColumn("dbo.Evento", "morador_acionador_id");
        }
    }
}
