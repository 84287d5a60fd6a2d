/*
 * Adds the non-null boolean vagas_ignorar_moto to Condominio, and drops it again on downgrade.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class VagasIgnorarMoto : DbMigration
    {
        public override void Up()
        {
            // Existing Condominio rows get false as their value.
            AddColumn("dbo.Condominio", "vagas_ignorar_moto", c => c.Boolean(nullable: false, defaultValue: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Condominio", "vagas_ignorar_moto");
        }
    }
}
