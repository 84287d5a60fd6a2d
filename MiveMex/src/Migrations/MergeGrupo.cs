/*
 * Makes dbo.Grupo.baixa_cofre a non-nullable boolean, and turns it back into a nullable one on
 * downgrade.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class MergeGrupo : DbMigration
    {
        public override void Up()
        {
            AlterColumn("dbo.Grupo", "baixa_cofre", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            // Relaxing back to nullable keeps the values already stored.
            AlterColumn("dbo.Grupo", "baixa_cofre", c => c.Boolean());
        }
    }
}
