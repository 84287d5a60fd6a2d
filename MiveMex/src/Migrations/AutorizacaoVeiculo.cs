/*
 * Adds four string columns to dbo.AutorizacaoAcesso: a photo field and three vehicle fields. Down
 * drops the same four columns.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AutorizacaoVeiculo : DbMigration
    {
        public override void Up()
        {
            // c.String() with no options makes a nullable column, so existing rows get null and
            // need no default.
            AddColumn("dbo.AutorizacaoAcesso", "foto", c => c.String());
            AddColumn("dbo.AutorizacaoAcesso", "veiculo_marca_modelo", c => c.String());
            AddColumn("dbo.AutorizacaoAcesso", "veiculo_cor", c => c.String());
            AddColumn("dbo.AutorizacaoAcesso", "veiculo_placa", c => c.String());
        }
        
        /// <summary>
        /// Drops the columns in the reverse order of Up, and any data stored in them is lost.
        /// </summary>
        public override void Down()
        {
            DropColumn("dbo.AutorizacaoAcesso", "veiculo_placa");
            DropColumn("dbo.AutorizacaoAcesso", "veiculo_cor");
            DropColumn("dbo.AutorizacaoAcesso", "veiculo_marca_modelo");
            DropColumn("dbo.AutorizacaoAcesso", "foto");
        }
    }
}
