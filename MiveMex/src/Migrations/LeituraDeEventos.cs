/*
 * Adds a nullable timestamp to dbo.Modulo and a required 64-bit column to dbo.Evento, removing
 * both on downgrade.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class LeituraDeEventos : DbMigration
    {
        public override void Up()
        {
            // The timestamp allows nulls, so rows present at upgrade start with no value.
            AddColumn("dbo.Modulo", "data_ultima_leitura", c => c.DateTime());
            AddColumn("dbo.Evento", "id_equipamento", c => c.Long(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Evento", "id_equipamento");
            DropColumn("dbo.Modulo", "data_ultima_leitura");
        }
    }
}
