/*
 * Adds a nullable string filtro_evento column to ReceptorSaida, so existing rows start with null;
 * Down drops the column and its values.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ReceptorSaida__filtro_evento : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ReceptorSaida", "filtro_evento", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.ReceptorSaida", "filtro_evento");
        }
    }
}
