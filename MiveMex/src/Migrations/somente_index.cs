/*
 * Switches the index on Evento.data from clustered to non-clustered, and Down switches it back.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class somente_index : DbMigration
    {
        public override void Up()
        {
            // The drop comes first because the new index takes the same default name, derived from
            // the data column.
            DropIndex("dbo.Evento", new[] { "data" });
            CreateIndex("dbo.Evento", "data");
        }
        
        public override void Down()
        {
            DropIndex("dbo.Evento", new[] { "data" });
            CreateIndex("dbo.Evento", "data", clustered: true);
        }
    }
}
