/*
 * Adds two Boolean flags to dbo.Condominio, facial_morador and facial_visitante. Down drops them
 * in the reverse order.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class CondominioFacial : DbMigration
    {
        public override void Up()
        {
            // Boolean() is called without nullable: false, so existing rows hold null rather than
            // false until a value is written.
            AddColumn("dbo.Condominio", "facial_morador", c => c.Boolean());
            AddColumn("dbo.Condominio", "facial_visitante", c => c.Boolean());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Condominio", "facial_visitante");
            DropColumn("dbo.Condominio", "facial_morador");
        }
    }
}
