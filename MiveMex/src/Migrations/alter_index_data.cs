/*
 * Removes the non-unique INDEX_DATA index on Evento.data that index_data created, and Down
 * rebuilds it with identical settings.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class alter_index_data : DbMigration
    {
        public override void Up()
        {
            DropIndex("dbo.Evento", "INDEX_DATA");
        }
        
        public override void Down()
        {
            CreateIndex("dbo.Evento", "data", unique: false, name: "INDEX_DATA");
        }
    }
}
