/*
 * Adds two nullable integer columns to dbo.Evento. It indexes dispositivo_id_local and links it to
 * dbo.Dispositivo.id_local, while dispositivo_id gets neither.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class Evento_Dispositivo : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Evento", "dispositivo_id", c => c.Int());
            AddColumn("dbo.Evento", "dispositivo_id_local", c => c.Int());
            CreateIndex("dbo.Evento", "dispositivo_id_local");
            // Each non-null dispositivo_id_local must match an id_local in dbo.Dispositivo.
            AddForeignKey("dbo.Evento", "dispositivo_id_local", "dbo.Dispositivo", "id_local");
        }
        
        public override void Down()
        {
            // Down reverses Up, so the foreign key and the index are removed before their column
            // can be dropped.
            DropForeignKey("dbo.Evento", "dispositivo_id_local", "dbo.Dispositivo");
            DropIndex("dbo.Evento", new[] { "dispositivo_id_local" });
            DropColumn("dbo.Evento", "dispositivo_id_local");
            DropColumn("dbo.Evento", "dispositivo_id");
        }
    }
}
