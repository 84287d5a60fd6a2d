/*
 * Adds an optional binary imagem_facial column to Galeria; Down drops it along with any bytes
 * stored there.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class Galeria_imagemFacial : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Galeria", "imagem_facial", c => c.Binary());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Galeria", "imagem_facial");
        }
    }
}
