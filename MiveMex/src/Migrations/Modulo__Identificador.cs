/*
 * Adds a nullable text column, identificador_equipamento, to Modulo, so existing rows start
 * without a value. Down drops the column.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public sealed partial class Modulo__Identificador : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Modulo", "identificador_equipamento", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Modulo", "identificador_equipamento");
        }
    }
}
