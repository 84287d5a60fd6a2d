/*
 * Adds a nullable text column observacao to Unidade on Up and removes it on Down.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ObservacaoUnidade : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Unidade", "observacao", c => c.String());
        }
        
        public override void Down()
        {
            // Any notes already stored are lost.
            DropColumn("dbo.Unidade", "observacao");
        }
    }
}
