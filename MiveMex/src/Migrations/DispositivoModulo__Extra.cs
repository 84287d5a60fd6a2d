/*
 * Adds the required boolean column extra to dbo.DispositivoModulo and removes it again on
 * rollback.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class DispositivoModulo__Extra : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.DispositivoModulo", "extra", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            // Dropping the column discards each row's stored flag.
            DropColumn("dbo.DispositivoModulo", "extra");
        }
    }
}
