/*
 * Renames DispositivoControlId to MoradorModulo and links it to Modulo through a new indexed,
 * non-null modulo_id key. Down undoes these steps in reverse order and does the rename last.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class MoradorModulo : DbMigration
    {
        public override void Up()
        {
            RenameTable(name: "dbo.DispositivoControlId", newName: "MoradorModulo");
            AddColumn("dbo.MoradorModulo", "modulo_id", c => c.Int(nullable: false));
            CreateIndex("dbo.MoradorModulo", "modulo_id");
            // With cascade delete, deleting a Modulo row also deletes the MoradorModulo rows that
            // refer to it.
            AddForeignKey("dbo.MoradorModulo", "modulo_id", "dbo.Modulo", "modulo", cascadeDelete: true);
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.MoradorModulo", "modulo_id", "dbo.Modulo");
            DropIndex("dbo.MoradorModulo", new[] { "modulo_id" });
            DropColumn("dbo.MoradorModulo", "modulo_id");
            RenameTable(name: "dbo.MoradorModulo", newName: "DispositivoControlId");
        }
    }
}
