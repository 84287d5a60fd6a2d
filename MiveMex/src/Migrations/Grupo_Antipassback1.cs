/*
 * Adds the nullable double column tempo_antipassback to dbo.Grupo and removes it again on
 * downgrade.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Grupo_Antipassback1 : DbMigration
    {
        public override void Up()
        {
            // Nullable, so existing rows simply hold null.
            AddColumn("dbo.Grupo", "tempo_antipassback", c => c.Double());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Grupo", "tempo_antipassback");
        }
    }
}
