/*
 * Adds two nullable string columns, sexo and observacao, to dbo.Pessoa. Down removes them in the
 * reverse order.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class PessoaCPF : DbMigration
    {
        public override void Up()
        {
            // With no length or nullable option, both columns allow null, so existing rows need no
            // value.
            AddColumn("dbo.Pessoa", "sexo", c => c.String());
            AddColumn("dbo.Pessoa", "observacao", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Pessoa", "observacao");
            DropColumn("dbo.Pessoa", "sexo");
        }
    }
}
