/*
 * Removes the four foreign keys from Evento to Dispositivo, Morador, Receptor and ReceptorSaida,
 * together with the indexes on those columns, and Down restores both. Up drops each key before
 * dropping the indexes. Down builds the indexes first and then adds the keys back.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class Evento_FKs : DbMigration
    {
        public override void Up()
        {
            DropForeignKey("dbo.Evento", "dispositivo_id_local", "dbo.Dispositivo");
            DropForeignKey("dbo.Evento", "morador_id_local", "dbo.Morador");
            DropForeignKey("dbo.Evento", "receptor_id", "dbo.Receptor");
            DropForeignKey("dbo.Evento", "receptor_saida_id", "dbo.ReceptorSaida");
            DropIndex("dbo.Evento", new[] { "dispositivo_id_local" });
            DropIndex("dbo.Evento", new[] { "receptor_id" });
            DropIndex("dbo.Evento", new[] { "receptor_saida_id" });
            DropIndex("dbo.Evento", new[] { "morador_id_local" });
        }
        
        public override void Down()
        {
            CreateIndex("dbo.Evento", "morador_id_local");
            CreateIndex("dbo.Evento", "receptor_saida_id");
            CreateIndex("dbo.Evento", "receptor_id");
            CreateIndex("dbo.Evento", "dispositivo_id_local");
            // The last argument names the referenced column in the principal table. For example,
            // Evento.receptor_saida_id points at ReceptorSaida.receptor_saida.
            AddForeignKey("dbo.Evento", "receptor_saida_id", "dbo.ReceptorSaida", "receptor_saida");
            AddForeignKey("dbo.Evento", "receptor_id", "dbo.Receptor", "receptor");
            AddForeignKey("dbo.Evento", "morador_id_local", "dbo.Morador", "id_local");
            AddForeignKey("dbo.Evento", "dispositivo_id_local", "dbo.Dispositivo", "id_local");
        }
    }
}
