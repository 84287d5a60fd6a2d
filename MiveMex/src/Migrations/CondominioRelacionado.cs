/*
 * Creates the CondominioRelacionado table on Up and drops it on Down; each row holds one
 * condominium's related text value and optional related id.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class CondominioRelacionado : DbMigration
    {
        public override void Up()
        {
            // condominio is the sole key and is required, while both related columns accept null.
            CreateTable(
                "dbo.CondominioRelacionado",
                c => new
                    {
                        condominio = c.Int(nullable: false),
                        cond_relacionado_ip = c.String(),
                        cond_relacionado_id = c.Int(),
                    })
                .PrimaryKey(t => t.condominio);
            
        }
        
        public override void Down()
        {
            // Dropping the table also discards every stored relation.
            DropTable("dbo.CondominioRelacionado");
        }
    }
}
