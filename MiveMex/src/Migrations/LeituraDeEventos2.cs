/*
 * Makes Evento.id_equipamento nullable; Down restores NOT NULL.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class LeituraDeEventos2 : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.Evento", "id_equipamento", c => c.Long());
        }
        
        public override void Down()
        {
            // Fails if any Evento row has a NULL id_equipamento at rollback time.
            AlterColumn("dbo.Evento", "id_equipamento", c => c.Long(nullable: false));
        }
    }
}
