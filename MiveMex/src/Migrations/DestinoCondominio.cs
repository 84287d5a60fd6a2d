/*
 * Adds a tipo column to Unidade and an identity column condominio to Condominio, and links each
 * Ocorrencia to a Condominio through a new indexed condominio_id foreign key on id_local; Down
 * removes these in reverse order.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class DestinoCondominio : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Unidade", "tipo", c => c.Int(nullable: false));
            AddColumn("dbo.Condominio", "condominio", c => c.Int(nullable: false, identity: true));
            AddColumn("dbo.Ocorrencia", "condominio_id", c => c.Int(nullable: false));
            CreateIndex("dbo.Ocorrencia", "condominio_id");
            // The key still targets id_local here; DestinoCondominio1 moves it to the condominio
            // column.
            AddForeignKey("dbo.Ocorrencia", "condominio_id", "dbo.Condominio", "id_local");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.Ocorrencia", "condominio_id", "dbo.Condominio");
            DropIndex("dbo.Ocorrencia", new[] { "condominio_id" });
            DropColumn("dbo.Ocorrencia", "condominio_id");
            DropColumn("dbo.Condominio", "condominio");
            DropColumn("dbo.Unidade", "tipo");
        }
    }
}
