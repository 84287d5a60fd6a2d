/*
 * Creates the dbo.ModuloHistorico table, with each row tied to a dbo.Modulo row through
 * modulo_id_local; Down removes it again.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ModuloHistoricoNovaTabela : DbMigration
    {
        public override void Up()
        {
            // id_local is an identity primary key and descricao is the only nullable column.
            // modulo_id_local gets an index alongside its foreign key.
            CreateTable(
                "dbo.ModuloHistorico",
                c => new
                    {
                        id_local = c.Int(nullable: false, identity: true),
                        modulo_id_local = c.Int(nullable: false),
                        descricao = c.Int(),
                        data_hora = c.Int(nullable: false),
                        data_hora_registro = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.id_local)
                .ForeignKey("dbo.Modulo", t => t.modulo_id_local)
                .Index(t => t.modulo_id_local);
        }
        
        public override void Down()
        {
            // The foreign key and the index are removed before the table itself.
            DropForeignKey("dbo.ModuloHistorico", "modulo_id_local", "dbo.Modulo");
            DropIndex("dbo.ModuloHistorico", new[] { "modulo_id_local" });
            DropTable("dbo.ModuloHistorico");
        }
    }
}
