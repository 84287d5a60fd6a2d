/*
 * Adds a string column fuso_horario to dbo.Condominio, null on existing rows; Down removes the
 * column along with its data.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class fuso_horario : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Condominio", "fuso_horario", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Condominio", "fuso_horario");
        }
    }
}
