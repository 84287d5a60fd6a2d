using System;
using System.Globalization;
using System.Data.Entity;
using System.Data.Entity.Migrations;

namespace MiveMex.Migrations
{
    public partial class alteracao_nome_campo_client : DbMigration
    {
        /// <summary>
        /// Replaces the Client columns dt_hora and cond with dt_insert. The old values are not
        /// copied over, so Down cannot restore them.
        /// </summary>
        public override void Up()
        {
            AddColumn("dbo.Client", "dt_insert", c => c.DateTime(nullable: false));
            DropColumn("dbo.Client", "dt_hora");
            DropColumn("dbo.Client", "cond");
            // Every existing row gets the same stamp: the migrating machine's local time,
            // written as an ISO 8601 literal independent of its current culture.
            var stamp = DateTime.Now.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
            Sql($"UPDATE dbo.\"Client\" SET dt_insert = '{stamp}'");
        }
        
        public override void Down()
        {
            AddColumn("dbo.Client", "cond", c => c.Int(nullable: false));
            AddColumn("dbo.Client", "dt_hora", c => c.DateTime(nullable: false));
            DropColumn("dbo.Client", "dt_insert");
        }
    }
}
