/*
 * Adds a required boolean edicao_documento column to dbo.Condominio and drops it on rollback.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Configuracao__edicaoDocumento : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Condominio", "edicao_documento", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            // Rolling back discards every stored edicao_documento value.
            DropColumn("dbo.Condominio", "edicao_documento");
        }
    }
}
