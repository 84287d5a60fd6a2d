/*
 * Adds a nullable text column origem to dbo.Veiculo, as Pessoa_Morador__Origem does for dbo.Pessoa
 * and dbo.Morador, and Down drops it.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Veiculo_Origem : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Veiculo", "origem", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Veiculo", "origem");
        }
    }
}
