/*
 * Removes liberacao_entrada from dbo.VisitanteDestino. Down re-adds it as a nullable boolean, so
 * the values Up dropped come back empty.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class TotemTV1 : DbMigration
    {
        public override void Up()
        {
            DropColumn("dbo.VisitanteDestino", "liberacao_entrada");
        }
        
        public override void Down()
        {
            AddColumn("dbo.VisitanteDestino", "liberacao_entrada", c => c.Boolean());
        }
    }
}
