/*
 * Adds a required boolean aciona_rele to Grupo, then sets it true on existing rows.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Grupo_AcionaRele : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Grupo", "aciona_rele", c => c.Boolean(nullable: false));
            // Runs after the column exists and replaces whatever default it received; the raw SQL
            // uses provider-specific quoting.
            Sql(@"UPDATE dbo.""Grupo"" SET aciona_rele = true");
        }
        
        public override void Down()
        {
            DropColumn("dbo.Grupo", "aciona_rele");
        }
    }
}
