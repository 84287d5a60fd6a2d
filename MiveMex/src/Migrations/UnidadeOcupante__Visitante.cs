/*
 * Links UnidadeOcupante to Visitante: Up adds two nullable int columns, indexes
 * ocupante_visitante_id_local and makes it a foreign key to Visitante.id_local, while
 * ocupante_visitante_id gets no key.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class UnidadeOcupante__Visitante : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.UnidadeOcupante", "ocupante_visitante_id", c => c.Int());
            AddColumn("dbo.UnidadeOcupante", "ocupante_visitante_id_local", c => c.Int());
            CreateIndex("dbo.UnidadeOcupante", "ocupante_visitante_id_local");
            AddForeignKey("dbo.UnidadeOcupante", "ocupante_visitante_id_local", "dbo.Visitante", "id_local");
        }
        
        public override void Down()
        {
            // Down removes the foreign key first, then the index, then the columns, because a
            // column cannot be dropped while a constraint still uses it.
            DropForeignKey("dbo.UnidadeOcupante", "ocupante_visitante_id_local", "dbo.Visitante");
            DropIndex("dbo.UnidadeOcupante", new[] { "ocupante_visitante_id_local" });
            DropColumn("dbo.UnidadeOcupante", "ocupante_visitante_id_local");
            DropColumn("dbo.UnidadeOcupante", "ocupante_visitante_id");
        }
    }
}
