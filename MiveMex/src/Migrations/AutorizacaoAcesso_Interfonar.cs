/*
 * Adds an optional boolean interfonar column to AutorizacaoAcesso and drops it again on rollback.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AutorizacaoAcesso_Interfonar : DbMigration
    {
        public override void Up()
        {
            // Nullable, so existing rows stay NULL rather than false.
            AddColumn("dbo.AutorizacaoAcesso", "interfonar", c => c.Boolean());
        }
        
        public override void Down()
        {
            DropColumn("dbo.AutorizacaoAcesso", "interfonar");
        }
    }
}
