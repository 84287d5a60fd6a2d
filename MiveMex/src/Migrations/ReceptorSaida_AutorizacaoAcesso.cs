/*
 * Adds a required boolean column acionamento_autorizacao_acesso to dbo.ReceptorSaida, and Down
 * removes it.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ReceptorSaida_AutorizacaoAcesso : DbMigration
    {
        public override void Up()
        {
            // With nullable set to false, every row, including rows already present, must hold
            // true or false.
            AddColumn("dbo.ReceptorSaida", "acionamento_autorizacao_acesso", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.ReceptorSaida", "acionamento_autorizacao_acesso");
        }
    }
}
