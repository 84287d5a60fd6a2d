/*
 * Creates dbo.SincronismoRetroativo, keyed by year with a required sincronizado flag. Down drops
 * the table.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class SincronismoRetroativo : DbMigration
    {
        public override void Up()
        {
            // ano is a primary key without identity, so each year appears at most once and its
            // value is given on insert.
            CreateTable(
                "dbo.SincronismoRetroativo",
                c => new
                    {
                        ano = c.Int(nullable: false),
                        sincronizado = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.ano);
            
        }
        
        public override void Down()
        {
            DropTable("dbo.SincronismoRetroativo");
        }
    }
}
