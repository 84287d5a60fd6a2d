/*
 * Adds a nullable text column nome_busca to Pessoa without filling it, so existing rows stay null;
 * Down drops the column and its data.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Migrations;

namespace MiveMex.Migrations
{
    public partial class Pessoa_nomeBusca : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Pessoa", "nome_busca", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Pessoa", "nome_busca");
        }
    }
}
