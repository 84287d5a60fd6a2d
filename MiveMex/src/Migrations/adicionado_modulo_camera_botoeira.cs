/*
 * Adds a nullable integer modulo_camera_id column to dbo.BotaoVirtual with no foreign key or
 * index. Down drops it again.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class adicionado_modulo_camera_botoeira : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.BotaoVirtual", "modulo_camera_id", c => c.Int());
        }
        
        public override void Down()
        {
            DropColumn("dbo.BotaoVirtual", "modulo_camera_id");
        }
    }
}
