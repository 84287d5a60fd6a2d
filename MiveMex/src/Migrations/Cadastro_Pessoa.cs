/*
 * Adds a nullable integer pessoa or pessoa_cadastro column to six tables. Down drops the same
 * columns in the reverse order of Up, so rolling back returns each table to its prior shape.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class Cadastro_Pessoa : DbMigration
    {
        public override void Up()
        {
            // Every added column is a nullable Int, so existing rows simply take NULL and no
            // default value is needed.
            AddColumn("dbo.Dispositivo", "pessoa", c => c.Int());
            AddColumn("dbo.Morador", "pessoa_cadastro", c => c.Int());
            AddColumn("dbo.Pessoa", "pessoa_cadastro", c => c.Int());
            AddColumn("dbo.Veiculo", "pessoa_cadastro", c => c.Int());
            AddColumn("dbo.DispositivoControlId", "pessoa", c => c.Int());
            AddColumn("dbo.DispositivoModulo", "pessoa", c => c.Int());
        }
        
        public override void Down()
        {
            DropColumn("dbo.DispositivoModulo", "pessoa");
            DropColumn("dbo.DispositivoControlId", "pessoa");
            DropColumn("dbo.Veiculo", "pessoa_cadastro");
            DropColumn("dbo.Pessoa", "pessoa_cadastro");
            DropColumn("dbo.Morador", "pessoa_cadastro");
            DropColumn("dbo.Dispositivo", "pessoa");
        }
    }
}
