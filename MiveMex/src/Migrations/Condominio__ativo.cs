/*
 * Adds the text column ativo to dbo.Condominio and fills it on existing rows; Down drops the
 * column again.
 */
namespace MiveMex.Migrations
{
    using MiveMex.Support;
    using System;
    using System.Data.Entity.Migrations;

    public partial class Condominio__ativo : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Condominio", "ativo", c => c.String());
            // Encrypt runs once, before the statement is built, so every existing row gets the
            // same string.
            Sql($"UPDATE dbo.\"Condominio\" SET ativo = '{Security.Encrypt("1")}'");
        }
        
        public override void Down()
        {
            DropColumn("dbo.Condominio", "ativo");
        }
    }
}
