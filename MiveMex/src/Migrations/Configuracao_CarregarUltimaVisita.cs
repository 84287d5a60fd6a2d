/*
 * Adds a non-nullable boolean column to dbo.Condominio and removes it on downgrade.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Configuracao_CarregarUltimaVisita : DbMigration
    {
        public override void Up()
        {
            // Default false fills rows already present, as the column allows no nulls.
            AddColumn("dbo.Condominio", "carrega_ultima_visita", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Condominio", "carrega_ultima_visita");
        }
    }
}
