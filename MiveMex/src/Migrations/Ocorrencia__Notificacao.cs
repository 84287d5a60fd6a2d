/*
 * Adds a non-nullable boolean notificar column to Ocorrencia. Down drops the column and any flags
 * stored in it.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class Ocorrencia__Notificacao : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Ocorrencia", "notificar", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Ocorrencia", "notificar");
        }
    }
}
