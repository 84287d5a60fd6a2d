/*
 * Migration adding the boolean column controla_vaga to dbo.ReceptorSaida; Down drops it.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ReceptorSaida__ControlaVaga : DbMigration
    {
        public override void Up()
        {
            // The column is non-nullable, so every existing and future row must hold a value.
            AddColumn("dbo.ReceptorSaida", "controla_vaga", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.ReceptorSaida", "controla_vaga");
        }
    }
}
