/*
 * Adds a required integer column, qtd_reserva_simultanea, to dbo.Area, and Down drops it.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class qtd_reserva_simultanea : DbMigration
    {
        public override void Up()
        {
            // The default of 0 gives every existing Area row a value for the new column.
            AddColumn("dbo.Area", "qtd_reserva_simultanea", c => c.Int(nullable: false, defaultValue: 0));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Area", "qtd_reserva_simultanea");
        }
    }
}
