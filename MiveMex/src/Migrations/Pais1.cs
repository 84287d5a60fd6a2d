/*
 * Adds a nullable nome text column with no length limit to dbo.Pais, and Down drops it again.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Pais1 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Pais", "nome", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Pais", "nome");
        }
    }
}
