/*
 * Adds the string column cor_app to dbo.Condominio, where existing rows start as null; Down drops
 * it along with its values.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Condominio_Cor : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Condominio", "cor_app", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Condominio", "cor_app");
        }
    }
}
