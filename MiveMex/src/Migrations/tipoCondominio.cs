/*
 * Adds a nullable integer tipo column to Condominio. Down drops the column along with any stored
 * values.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public sealed partial class tipoCondominio : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Condominio", "tipo", c => c.Int());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Condominio", "tipo");
        }
    }
}
