/*
 * Renames dbo.LogBravas to dbo.FilaBravas and adds the nullable text column pessoa_nome; Down
 * reverses both.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class FilaBravas_pessoa_nome : DbMigration
    {
        public override void Up()
        {
            RenameTable(name: "dbo.LogBravas", newName: "FilaBravas");
            AddColumn("dbo.FilaBravas", "pessoa_nome", c => c.String(maxLength: 100));
        }
        
        public override void Down()
        {
            // Steps run in reverse order, so the column is dropped while the table is still named
            // dbo.FilaBravas.
            DropColumn("dbo.FilaBravas", "pessoa_nome");
            RenameTable(name: "dbo.FilaBravas", newName: "LogBravas");
        }
    }
}
