/*
 * Adds a required boolean interfonar column to dbo.Condominio and drops it on rollback.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Configuracao__Interfonar : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Condominio", "interfonar", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            // Rolling back discards every stored interfonar value.
            DropColumn("dbo.Condominio", "interfonar");
        }
    }
}
