/*
 * Adds a boolean column interfonar to the Visitante table and drops it on Down.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Visitante_interfonar : DbMigration
    {
        public override void Up()
        {
            // No nullable: false is passed, so the column allows null and existing rows need no
            // value.
            AddColumn("dbo.Visitante", "interfonar", c => c.Boolean());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Visitante", "interfonar");
        }
    }
}
