/*
 * Entity Framework migration that adds a nullable string column endereco_complemento to
 * dbo.Visitante in Up; Down drops the column and any stored values.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class endereco_complemento : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Visitante", "endereco_complemento", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Visitante", "endereco_complemento");
        }
    }
}
