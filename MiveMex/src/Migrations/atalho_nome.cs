/*
 * Adds an optional string column atalho_nome, capped at 50 characters, to the Dispositivo table,
 * and Down drops it with its values.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class atalho_nome : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Dispositivo", "atalho_nome", c => c.String(maxLength: 50));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Dispositivo", "atalho_nome");
        }
    }
}
