/*
 * Entity Framework migration that adds seven string address columns to dbo.Visitante in Up and
 * drops the same seven in Down.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class endereco_visitante : DbMigration
    {
        public override void Up()
        {
            // No column passes nullable: false, so existing rows need no default value and start
            // with these fields empty.
            AddColumn("dbo.Visitante", "endereco", c => c.String());
            AddColumn("dbo.Visitante", "endereco_numero", c => c.String());
            AddColumn("dbo.Visitante", "endereco_bairro", c => c.String());
            AddColumn("dbo.Visitante", "endereco_estado", c => c.String());
            AddColumn("dbo.Visitante", "endereco_cidade", c => c.String());
            AddColumn("dbo.Visitante", "endereco_observacao1", c => c.String());
            AddColumn("dbo.Visitante", "endereco_observacao2", c => c.String());
        }
        
        public override void Down()
        {
            // Columns are dropped in the reverse order of creation, and any address data stored in
            // them is lost on rollback.
            DropColumn("dbo.Visitante", "endereco_observacao2");
            DropColumn("dbo.Visitante", "endereco_observacao1");
            DropColumn("dbo.Visitante", "endereco_cidade");
            DropColumn("dbo.Visitante", "endereco_estado");
            DropColumn("dbo.Visitante", "endereco_bairro");
            DropColumn("dbo.Visitante", "endereco_numero");
            DropColumn("dbo.Visitante", "endereco");
        }
    }
}
