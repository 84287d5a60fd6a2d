/*
 * Adds a nullable integer column equipamento_dispositivo_id to dbo.DispositivoModulo, and Down
 * removes it.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class CameraIntelbras : DbMigration
    {
        public override void Up()
        {
            // No nullable argument is passed, so rows that already exist hold NULL in the new
            // column.
            AddColumn("dbo.DispositivoModulo", "equipamento_dispositivo_id", c => c.Int());
        }
        
        public override void Down()
        {
            DropColumn("dbo.DispositivoModulo", "equipamento_dispositivo_id");
        }
    }
}
