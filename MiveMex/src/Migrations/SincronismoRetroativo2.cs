/*
 * Adds a nullable dtCadastro datetime to dbo.Condominio and drops it on downgrade.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class SincronismoRetroativo2 : DbMigration
    {
        public override void Up()
        {
            // Existing condominium rows get null here.
            AddColumn("dbo.Condominio", "dtCadastro", c => c.DateTime());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Condominio", "dtCadastro");
        }
    }
}
