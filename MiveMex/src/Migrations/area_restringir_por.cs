/*
 * Adds a nullable string column, restringir_por, to dbo.Area. Down removes it again and discards
 * whatever values it held.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class area_restringir_por : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Area", "restringir_por", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Area", "restringir_por");
        }
    }
}
