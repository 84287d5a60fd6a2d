/*
 * Adds a required integer column, pessoa_finalizacao, to dbo.Ocorrencia. Down drops it, discarding
 * any stored values.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class Ocorrencia_PessoaFinalizacao : DbMigration
    {
        public override void Up()
        {
            // Because the column is non-nullable, every existing row must get a value when the
            // column is added.
            AddColumn("dbo.Ocorrencia", "pessoa_finalizacao", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Ocorrencia", "pessoa_finalizacao");
        }
    }
}
