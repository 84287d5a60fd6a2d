/*
 * Migration adding a nullable binary imagem_quadrada column to Galeria; Down drops it again,
 * discarding any stored data.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class Galeria__Quadrada : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Galeria", "imagem_quadrada", c => c.Binary());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Galeria", "imagem_quadrada");
        }
    }
}
