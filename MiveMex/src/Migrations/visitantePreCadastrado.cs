/*
 * Adds a boolean pre_cadastrado column to Dispositivo that cannot hold null; Down drops the column
 * and any values stored in it.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class visitantePreCadastrado : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Dispositivo", "pre_cadastrado", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Dispositivo", "pre_cadastrado");
        }
    }
}
