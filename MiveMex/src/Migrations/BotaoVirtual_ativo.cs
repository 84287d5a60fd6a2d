/*
 * Makes BotaoVirtual.ativo required, first turning every stored null into true.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class BotaoVirtual_ativo : DbMigration
    {
        public override void Up()
        {
            // Must run before the AlterColumn below, since a NOT NULL change fails while any null
            // remains.
            Sql("UPDATE dbo.\"BotaoVirtual\" SET ativo = true WHERE ativo IS NULL");
            AlterColumn("dbo.BotaoVirtual", "ativo", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            AlterColumn("dbo.BotaoVirtual", "ativo", c => c.Boolean());
        }
    }
}
