/*
 * Adds an optional integer column qr_code_cript to Condominio; Down drops it and discards any
 * values stored there.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class Condominio__QrCodeCript : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Condominio", "qr_code_cript", c => c.Int());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Condominio", "qr_code_cript");
        }
    }
}
