/*
 * Adds a nullable integer pessoa column to Visitante and Ocorrencia, so existing rows take NULL.
 * Down drops both columns in the reverse order of Up.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class ControleAcesso_Pessoa : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Visitante", "pessoa", c => c.Int());
            AddColumn("dbo.Ocorrencia", "pessoa", c => c.Int());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Ocorrencia", "pessoa");
            DropColumn("dbo.Visitante", "pessoa");
        }
    }
}
