/*
 * Adds a non-nullable boolean encomenda_publica column to ReceptorSaida in one step, with no
 * nullable stage or backfill as other flags use; Down drops it.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class adicionado_encomenda_publica : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ReceptorSaida", "encomenda_publica", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.ReceptorSaida", "encomenda_publica");
        }
    }
}
