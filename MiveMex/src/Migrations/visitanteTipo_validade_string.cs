/*
 * Changes validade in dbo.VisitanteTipo from a non-null integer to text.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class visitanteTipo_validade_string : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.VisitanteTipo", "validade", c => c.String());
        }
        
        public override void Down()
        {
            // Reverting converts back to a non-null int, so every stored value must be present and
            // numeric.
            AlterColumn("dbo.VisitanteTipo", "validade", c => c.Int(nullable: false));
        }
    }
}
