/*
 * Adds a nullable text column to dbo.Condominio on upgrade and removes it on downgrade.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class CamposObrigatoriosVisitante : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Condominio", "camposObrigatoriosVisitante", c => c.String());
        }
        
        public override void Down()
        {
            // Dropping the column discards any values stored in it.
            DropColumn("dbo.Condominio", "camposObrigatoriosVisitante");
        }
    }
}
