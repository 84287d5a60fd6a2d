/*
 * Creates a clustered index on Evento.data under the default name derived from the column.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class alter_index_data_two : DbMigration
    {
        public override void Up()
        {
            CreateIndex("dbo.Evento", "data", clustered: true);
        }
        
        public override void Down()
        {
            // Dropping by column list resolves the same derived name that Up used.
            DropIndex("dbo.Evento", new[] { "data" });
        }
    }
}
