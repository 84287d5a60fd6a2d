/*
 * Up removes the index on Dispositivo.dispositivo; Down recreates it as a unique index, which
 * fails if rows then share a value.
 */
using System.Data.Entity;
using System.Data.Entity.Migrations;

namespace MiveMex.Migrations
{
    public partial class Dipositivo__unique : DbMigration
    {
        public override void Up()
        {
            DropIndex("dbo.Dispositivo", new[] { "dispositivo" });
        }
        
        public override void Down()
        {
            CreateIndex("dbo.Dispositivo", "dispositivo", true);
        }
    }
}
