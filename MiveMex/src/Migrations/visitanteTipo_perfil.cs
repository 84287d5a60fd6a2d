/*
 * Entity Framework migration that adds a nullable string column perfil to dbo.VisitanteTipo in Up
 * and drops it in Down.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class visitanteTipo_perfil : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.VisitanteTipo", "perfil", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.VisitanteTipo", "perfil");
        }
    }
}
