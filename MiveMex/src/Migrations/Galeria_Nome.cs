/*
 * Adds the text column Galeria.nome and fills existing rows with random UUIDs.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Galeria_Nome : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Galeria", "nome", c => c.String());
            // uuid_generate_v4 comes from the PostgreSQL uuid-ossp extension, created here only if
            // absent; Down leaves the extension installed.
            Sql("CREATE EXTENSION IF NOT EXISTS \"uuid-ossp\"; UPDATE dbo.\"Galeria\" SET nome = uuid_generate_v4() WHERE nome IS NULL");
        }
        
        public override void Down()
        {
            DropColumn("dbo.Galeria", "nome");
        }
    }
}
