/*
 * Renames Bloco's condominio column to condominio_id by adding, copying and dropping, so existing
 * values survive; Down runs the same steps in reverse.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class Bloco__CondominioId : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Bloco", "condominio_id", c => c.Int());
            // The copy must run after the new column exists and before the old one is dropped, or
            // the values are lost.
            Sql("update dbo.\"Bloco\" set condominio_id = condominio");
            DropColumn("dbo.Bloco", "condominio");
        }
        
        public override void Down()
        {
            AddColumn("dbo.Bloco", "condominio", c => c.Int());
            Sql("update dbo.\"Bloco\" set condominio = condominio_id");
            DropColumn("dbo.Bloco", "condominio_id");
        }
    }
}
