/*
 * Adds a string column areas to VisitanteTipo, with no length or nullability given in the call,
 * and Down drops it again.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class VisitanteAreaContagem__VisitanteTipo_Areas : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.VisitanteTipo", "areas", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.VisitanteTipo", "areas");
        }
    }
}
