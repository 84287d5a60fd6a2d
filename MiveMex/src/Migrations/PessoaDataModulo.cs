/*
 * Adds a nullable pessoa_criacao integer and two timestamps to Modulo: dt_insert is required and
 * dt_update is optional. Down drops all three columns.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class PessoaDataModulo : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Modulo", "pessoa_criacao", c => c.Int());
            AddColumn("dbo.Modulo", "dt_insert", c => c.DateTime(nullable: false));
            AddColumn("dbo.Modulo", "dt_update", c => c.DateTime());
            // Stamps every existing Modulo row with the current time. suppressTransaction runs the
            // statement outside the migration's transaction.
            Sql(@"UPDATE dbo.""Modulo"" SET dt_insert = now()", suppressTransaction: true);
        }
        
        public override void Down()
        {
            DropColumn("dbo.Modulo", "dt_update");
            DropColumn("dbo.Modulo", "dt_insert");
            DropColumn("dbo.Modulo", "pessoa_criacao");
        }
    }
}
