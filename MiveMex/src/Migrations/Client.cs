/*
 * Creates the dbo.Client table when the migration is applied and drops it when rolled back.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Client : DbMigration
    {
        public override void Up()
        {
            // id_local is a database-generated identity key; the three text columns are nullable
            // with a 100-character limit, while gente_ultima_alteracao requires a date.
            CreateTable(
                "dbo.Client",
                c => new
                    {
                        id_local = c.Int(nullable: false, identity: true),
                        ipv4 = c.String(maxLength: 100),
                        nome = c.String(maxLength: 100),
                        condominio_local = c.String(maxLength: 100),
                        gente_ultima_alteracao = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.id_local);
            
        }
        
        public override void Down()
        {
            DropTable("dbo.Client");
        }
    }
}
