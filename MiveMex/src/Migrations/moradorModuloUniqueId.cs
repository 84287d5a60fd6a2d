/*
 * Up puts a unique index on MoradorModulo.morador_modulo, which fails if existing rows already
 * share a value; Down drops that index by its column.
 */
using System.Data.Entity;
using System.Data.Entity.Migrations;

namespace MiveMex.Migrations
{
    public partial class moradorModuloUniqueId : DbMigration
    {
        public override void Up()
        {
            CreateIndex("dbo.MoradorModulo", "morador_modulo", unique: true);
        }
        
        public override void Down()
        {
            DropIndex("dbo.MoradorModulo", new[] { "morador_modulo" });
        }
    }
}
