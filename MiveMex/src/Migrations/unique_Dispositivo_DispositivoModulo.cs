/*
 * Entity Framework migration that makes the pair tipo_id and serial unique on dbo.Dispositivo and
 * adds a uniquely indexed dispositivo_modulo column.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class unique_Dispositivo_DispositivoModulo : DbMigration
    {
        public override void Up()
        {
            DropIndex("dbo.Dispositivo", new[] { "tipo_id" });
            // Up fails if existing rows already share a tipo_id and serial pair.
            CreateIndex("dbo.Dispositivo", new[] { "tipo_id", "serial" }, unique: true, name: "IX_tipo_serial");
            AddColumn("dbo.DispositivoModulo", "dispositivo_modulo", c => c.Int());
            CreateIndex("dbo.DispositivoModulo", "dispositivo_modulo", unique: true);
        }
        
        public override void Down()
        {
            DropIndex("dbo.DispositivoModulo", new[] { "dispositivo_modulo" });
            DropIndex("dbo.Dispositivo", "IX_tipo_serial");
            // Restores the non-unique index on tipo_id alone.
            CreateIndex("dbo.Dispositivo", "tipo_id");
        }
    }
}
