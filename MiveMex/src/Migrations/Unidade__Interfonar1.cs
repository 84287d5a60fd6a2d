/*
 * Makes Unidade.interfonar non-nullable, relying on Unidade__Interfonar having set every row to
 * false; Down makes it nullable again.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Unidade__Interfonar1 : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.Unidade", "interfonar", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            AlterColumn("dbo.Unidade", "interfonar", c => c.Boolean());
        }
    }
}
