namespace MiveMex.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public partial class VisitanteVisita : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Visitante", "ult_visita_dt_ini", c => c.DateTime());
            AddColumn("dbo.Visitante", "ult_visita_dt_fim", c => c.DateTime());
            AddColumn("dbo.Visitante", "ult_visita_finalizada", c => c.Boolean());
            DropColumn("dbo.Visitante", "ultima_visita_data");
        }
        
        public override void Down()
        {
            AddColumn("dbo.Visitante", "ultima_visita_data", c => c.DateTime());
            DropColumn("dbo.Visitante", "ult_visita_finalizada");
            DropColumn("dbo.Visitante", "ult_visita_dt_fim");
            DropColumn("dbo.Visitante", "ult_visita_dt_ini");
        }
    }
}
