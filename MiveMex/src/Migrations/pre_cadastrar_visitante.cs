/*
 * Adds a boolean pre_cadastra_visitante column to Condominio that cannot hold null, with the same
 * name as the ReceptorSaida column; Down drops it.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class pre_cadastrar_visitante : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Condominio", "pre_cadastra_visitante", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Condominio", "pre_cadastra_visitante");
        }
    }
}
