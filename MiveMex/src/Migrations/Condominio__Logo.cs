/*
 * Adds a string column logo to dbo.Condominio, null on existing rows; Down drops the column
 * together with its stored values.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Condominio__Logo : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Condominio", "logo", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Condominio", "logo");
        }
    }
}
