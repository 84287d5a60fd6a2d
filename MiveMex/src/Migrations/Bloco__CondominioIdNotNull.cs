/*
 * Makes Bloco.condominio_id non-nullable on Up and nullable again on Down; Up fails if any row
 * still holds null in that column.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class Bloco__CondominioIdNotNull : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.Bloco", "condominio_id", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            AlterColumn("dbo.Bloco", "condominio_id", c => c.Int());
        }
    }
}
