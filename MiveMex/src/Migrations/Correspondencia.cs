/*
 * Adds flag and identifier columns to dbo.Unidade, dbo.Condominio and dbo.ReceptorSaida on
 * upgrade, and drops the same four columns in reverse order on downgrade.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Correspondencia : DbMigration
    {
        public override void Up()
        {
            // Each non-nullable flag gets default false so that rows already present receive a
            // value.
            AddColumn("dbo.Unidade", "correspondencia_ativa", c => c.Boolean(nullable: false, defaultValue: false));
            // Unlike the flags, this text column is nullable and needs no default.
            AddColumn("dbo.Unidade", "armario_id", c => c.String());
            AddColumn("dbo.Condominio", "avisa_correspondencia", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.ReceptorSaida", "avisa_correspondencia", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.ReceptorSaida", "avisa_correspondencia");
            DropColumn("dbo.Condominio", "avisa_correspondencia");
            DropColumn("dbo.Unidade", "armario_id");
            DropColumn("dbo.Unidade", "correspondencia_ativa");
        }
    }
}
