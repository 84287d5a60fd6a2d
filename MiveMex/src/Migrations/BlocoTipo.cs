/*
 * Adds a non-nullable integer tipo column to Bloco. Down drops the column and its values.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public sealed partial class BlocoTipo : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Bloco", "tipo", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Bloco", "tipo");
        }
    }
}
