/*
 * Migration adding identifica_acionamento to dbo.BotaoVirtual; Down drops it.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class identificaAcionamentoBotoeira : DbMigration
    {
        public override void Up()
        {
            // c.Boolean() is nullable, so existing rows hold null rather than false.
            AddColumn("dbo.BotaoVirtual", "identifica_acionamento", c => c.Boolean());
        }
        
        public override void Down()
        {
            DropColumn("dbo.BotaoVirtual", "identifica_acionamento");
        }
    }
}
