/*
 * Swaps the plain index on Dispositivo.tipo_id for the unique composite index IX_tipo_serial, so a
 * serial may repeat only under different tipo_id values; Down restores the plain index.
 */
using System.Data.Entity;
using System.Data.Entity.Migrations;

namespace MiveMex.Migrations
{
    public partial class Dipositivo__unique_serial_tipo : DbMigration
    {
        public override void Up()
        {
            DropIndex("dbo.Dispositivo", new[] { "tipo_id" });
            CreateIndex("dbo.Dispositivo", new[] { "tipo_id", "serial" }, true, "IX_tipo_serial");
        }
        
        public override void Down()
        {
            DropIndex("dbo.Dispositivo", "IX_tipo_serial");
            CreateIndex("dbo.Dispositivo", "tipo_id");
        }
    }
}
