/*
 * Makes oculto and ativo on CondominioRelacionado non-nullable, which works only because
 * CondominioIrmao filled every existing row first; altering a column that still holds nulls to NOT
 * NULL fails, and Down makes both nullable again.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class CondominioIrmao1 : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.CondominioRelacionado", "oculto", c => c.Boolean(nullable: false));
            AlterColumn("dbo.CondominioRelacionado", "ativo", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            AlterColumn("dbo.CondominioRelacionado", "ativo", c => c.Boolean());
            AlterColumn("dbo.CondominioRelacionado", "oculto", c => c.Boolean());
        }
    }
}
