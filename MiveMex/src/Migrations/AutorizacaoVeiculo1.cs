/*
 * Adds a nullable string column, documento_tipo, to dbo.AutorizacaoAcesso. Down drops it, which
 * discards any values stored there.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AutorizacaoVeiculo1 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.AutorizacaoAcesso", "documento_tipo", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.AutorizacaoAcesso", "documento_tipo");
        }
    }
}
