/*
 * Adds the nullable text column validade_n to dbo.Grupo; Down drops it, discarding whatever it
 * held.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class validade_n : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Grupo", "validade_n", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Grupo", "validade_n");
        }
    }
}
