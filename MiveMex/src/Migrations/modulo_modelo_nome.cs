/*
 * Adds a string column modelo_nome to the Modulo table in Up, with no length given; Down removes
 * the column again.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class modulo_modelo_nome : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Modulo", "modelo_nome", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Modulo", "modelo_nome");
        }
    }
}
