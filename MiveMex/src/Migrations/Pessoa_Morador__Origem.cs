/*
 * Adds a nullable text column named origem to both dbo.Morador and dbo.Pessoa, and Down drops the
 * two in reverse order.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Pessoa_Morador__Origem : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Morador", "origem", c => c.String());
            AddColumn("dbo.Pessoa", "origem", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Pessoa", "origem");
            DropColumn("dbo.Morador", "origem");
        }
    }
}
