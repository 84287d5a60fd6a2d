/*
 * Adds a required int ordem_telefone to Morador and an optional boolean inadimplente to Unidade;
 * Down drops them in reverse order.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Morador_OrdemTelefone : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Morador", "ordem_telefone", c => c.Int(nullable: false));
            // Nullable, so existing Unidade rows stay NULL.
            AddColumn("dbo.Unidade", "inadimplente", c => c.Boolean());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Unidade", "inadimplente");
            DropColumn("dbo.Morador", "ordem_telefone");
        }
    }
}
