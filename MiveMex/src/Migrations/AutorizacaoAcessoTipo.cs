/*
 * Links each AutorizacaoAcesso row to a VisitanteTipo row through an indexed foreign key; Down
 * undoes the steps in reverse order.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AutorizacaoAcessoTipo : DbMigration
    {
        public override void Up()
        {
            // Required column, so every existing row must end up holding a valid visitante_tipo
            // key or the foreign key step fails.
            AddColumn("dbo.AutorizacaoAcesso", "visitante_tipo_id", c => c.Int(nullable: false));
            CreateIndex("dbo.AutorizacaoAcesso", "visitante_tipo_id");
            AddForeignKey("dbo.AutorizacaoAcesso", "visitante_tipo_id", "dbo.VisitanteTipo", "visitante_tipo");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.AutorizacaoAcesso", "visitante_tipo_id", "dbo.VisitanteTipo");
            DropIndex("dbo.AutorizacaoAcesso", new[] { "visitante_tipo_id" });
            DropColumn("dbo.AutorizacaoAcesso", "visitante_tipo_id");
        }
    }
}
