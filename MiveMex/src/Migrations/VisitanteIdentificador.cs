/*
 * Adds a string column identificador to Ocorrencia, and Down drops it again.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class VisitanteIdentificador : DbMigration
    {
        public override void Up()
        {
            // String() with no nullability argument leaves the column nullable, so existing rows
            // hold null.
            AddColumn("dbo.Ocorrencia", "identificador", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Ocorrencia", "identificador");
        }
    }
}
