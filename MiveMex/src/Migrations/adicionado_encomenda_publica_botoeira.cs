/*
 * Adds a non-nullable boolean encomenda_publica column to BotaoVirtual in one step, with no
 * nullable stage or backfill as other flags use; Down drops it.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class adicionado_encomenda_publica_botoeira : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.BotaoVirtual", "encomenda_publica", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.BotaoVirtual", "encomenda_publica");
        }
    }
}
