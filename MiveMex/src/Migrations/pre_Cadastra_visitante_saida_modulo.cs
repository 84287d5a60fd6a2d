/*
 * Adds a boolean pre_cadastra_visitante column to ReceptorSaida that cannot hold null; Down drops
 * the column and its stored values.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class pre_Cadastra_visitante_saida_modulo : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.ReceptorSaida", "pre_cadastra_visitante", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.ReceptorSaida", "pre_cadastra_visitante");
        }
    }
}
