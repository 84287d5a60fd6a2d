/*
 * Adds an optional text column identificador to both ReceptorSaida and Grupo; Down removes them in
 * the reverse order of Up.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class identificador : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ReceptorSaida", "identificador", c => c.String());
            AddColumn("dbo.Grupo", "identificador", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Grupo", "identificador");
            DropColumn("dbo.ReceptorSaida", "identificador");
        }
    }
}
