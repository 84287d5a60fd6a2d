/*
 * Migration adding a nome_busca string column to dbo.Area, dbo.Unidade, dbo.Bloco and
 * dbo.Condominio; Down removes all four.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class nome_busca_bloco_unidade_area_condominio_ : DbMigration
    {
        public override void Up()
        {
            // c.String() without arguments gives a nullable column with no length limit set.
            AddColumn("dbo.Area", "nome_busca", c => c.String());
            AddColumn("dbo.Unidade", "nome_busca", c => c.String());
            AddColumn("dbo.Bloco", "nome_busca", c => c.String());
            AddColumn("dbo.Condominio", "nome_busca", c => c.String());
        }
        
        public override void Down()
        {
            // The drops run in the reverse of Up's order; the four columns do not depend on one
            // another.
            DropColumn("dbo.Condominio", "nome_busca");
            DropColumn("dbo.Bloco", "nome_busca");
            DropColumn("dbo.Unidade", "nome_busca");
            DropColumn("dbo.Area", "nome_busca");
        }
    }
}
