/*
 * Adds two nullable boolean columns, oculto and ativo, to CondominioRelacionado and sets every
 * existing row to oculto false and ativo true; Down drops both columns.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class CondominioIrmao : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.CondominioRelacionado", "oculto", c => c.Boolean());
            AddColumn("dbo.CondominioRelacionado", "ativo", c => c.Boolean());
            // The backfill runs before any NOT NULL change, so existing rows hold no nulls when
            // CondominioIrmao1 tightens these columns.
            Sql("UPDATE dbo.\"CondominioRelacionado\" SET oculto = false, ativo = true;");
        }
        
        public override void Down()
        {
            DropColumn("dbo.CondominioRelacionado", "ativo");
            DropColumn("dbo.CondominioRelacionado", "oculto");
        }
    }
}
