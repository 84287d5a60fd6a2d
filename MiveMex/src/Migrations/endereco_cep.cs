/*
 * Entity Framework migration that adds a nullable string column endereco_cep to dbo.Visitante;
 * Down drops it along with its values.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class endereco_cep : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Visitante", "endereco_cep", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Visitante", "endereco_cep");
        }
    }
}
