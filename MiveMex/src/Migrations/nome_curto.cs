/*
 * Adds an optional text column nome_curto, capped at 80 characters, to dbo.Condominio, and Down
 * drops it again.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class nome_curto : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Condominio", "nome_curto", c => c.String(maxLength: 80));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Condominio", "nome_curto");
        }
    }
}
