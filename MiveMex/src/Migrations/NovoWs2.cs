/*
 * Adds three nullable columns: dt_update to dbo.VisitanteTipo, ativo to dbo.BotaoVirtual and
 * autorizado_por to dbo.Ocorrencia.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class NovoWs2 : DbMigration
    {
        public override void Up()
        {
            // All three are nullable, so rows already present get null and need no default value.
            AddColumn("dbo.VisitanteTipo", "dt_update", c => c.DateTime());
            AddColumn("dbo.BotaoVirtual", "ativo", c => c.Boolean());
            AddColumn("dbo.Ocorrencia", "autorizado_por", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Ocorrencia", "autorizado_por");
            DropColumn("dbo.BotaoVirtual", "ativo");
            DropColumn("dbo.VisitanteTipo", "dt_update");
        }
    }
}
