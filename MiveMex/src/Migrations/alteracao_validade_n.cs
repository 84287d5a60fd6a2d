/*
 * Swaps the validade_n column of dbo.Grupo for validade_visitante, both nullable text; Down swaps
 * them back.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class alteracao_validade_n : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Grupo", "validade_visitante", c => c.String());
            // Values in validade_n are not carried into validade_visitante; dropping the column
            // discards them.
            DropColumn("dbo.Grupo", "validade_n");
        }
        
        public override void Down()
        {
            AddColumn("dbo.Grupo", "validade_n", c => c.String());
            DropColumn("dbo.Grupo", "validade_visitante");
        }
    }
}
