/*
 * Rekeys VisitanteTipo per condominium: it removes the foreign keys and indexes that Visitante and
 * AutorizacaoAcesso hold on it, empties the table, and replaces the primary key with the new
 * visitante_tipo_condominio_id column alongside a condominio_id column. Down reverses the steps in
 * opposite order.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class CondominioIrmao2 : DbMigration
    {
        public override void Up()
        {
            // Both references are dropped first, because the truncate below is refused while other
            // tables still point at VisitanteTipo.
            DropForeignKey("dbo.Visitante", "visitante_tipo_id", "dbo.VisitanteTipo");
            DropForeignKey("dbo.AutorizacaoAcesso", "visitante_tipo_id", "dbo.VisitanteTipo");
            DropIndex("dbo.AutorizacaoAcesso", new[] { "visitante_tipo_id" });
            DropIndex("dbo.Visitante", new[] { "visitante_tipo_id" });
            // Emptying the table lets the two non-null integer columns be added without values for
            // old rows; every visitor type is lost, and Down restores none.
            Sql("TRUNCATE dbo.\"VisitanteTipo\";");
            DropPrimaryKey("dbo.VisitanteTipo");
            AddColumn("dbo.VisitanteTipo", "visitante_tipo_condominio_id", c => c.Int(nullable: false));
            AddColumn("dbo.VisitanteTipo", "condominio_id", c => c.Int(nullable: false));
            AddPrimaryKey("dbo.VisitanteTipo", "visitante_tipo_condominio_id");
        }
        
        public override void Down()
        {
            DropPrimaryKey("dbo.VisitanteTipo");
            DropColumn("dbo.VisitanteTipo", "condominio_id");
            DropColumn("dbo.VisitanteTipo", "visitante_tipo_condominio_id");
            AddPrimaryKey("dbo.VisitanteTipo", "visitante_tipo");
            CreateIndex("dbo.Visitante", "visitante_tipo_id");
            CreateIndex("dbo.AutorizacaoAcesso", "visitante_tipo_id");
            AddForeignKey("dbo.AutorizacaoAcesso", "visitante_tipo_id", "dbo.VisitanteTipo", "visitante_tipo");
            AddForeignKey("dbo.Visitante", "visitante_tipo_id", "dbo.VisitanteTipo", "visitante_tipo");
        }
    }
}
