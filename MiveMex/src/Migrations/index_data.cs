/*
 * Creates a non-unique index named INDEX_DATA on Evento.data, and Down removes it by that explicit
 * name.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class index_data : DbMigration
    {
        public override void Up()
        {
            CreateIndex("dbo.Evento", "data", unique: false, name: "INDEX_DATA");
        }
        
        public override void Down()
        {
            DropIndex("dbo.Evento", "INDEX_DATA");
        }
    }
}
