/*
 * Adds a boolean tempo_real column to Evento, and Down drops it again.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Evento__tempo_real : DbMigration
    {
        public override void Up()
        {
            // The column is non-nullable, so every row must hold a value.
            AddColumn("dbo.Evento", "tempo_real", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Evento", "tempo_real");
        }
    }
}
