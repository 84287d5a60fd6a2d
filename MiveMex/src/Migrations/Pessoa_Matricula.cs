/*
 * Adds a non-null boolean atalho to Dispositivo and the string columns cpf and matricula to
 * Pessoa. Down drops all three in reverse order.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Pessoa_Matricula : DbMigration
    {
        public override void Up()
        {
            // The default of false gives existing rows a value.
            AddColumn("dbo.Dispositivo", "atalho", c => c.Boolean(nullable: false, defaultValue: false));
            AddColumn("dbo.Pessoa", "cpf", c => c.String());
            AddColumn("dbo.Pessoa", "matricula", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Pessoa", "matricula");
            DropColumn("dbo.Pessoa", "cpf");
            DropColumn("dbo.Dispositivo", "atalho");
        }
    }
}
