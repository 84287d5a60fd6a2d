/*
 * Adds a nullable string column, id_integracao, to dbo.VisitanteTipo. Down drops it, which loses
 * any stored values.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class VisitanteTipo_IdIntegracao : DbMigration
    {
        public override void Up()
        {
            // c.String() with no options allows null, so existing rows are left without a value.
            AddColumn("dbo.VisitanteTipo", "id_integracao", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.VisitanteTipo", "id_integracao");
        }
    }
}
