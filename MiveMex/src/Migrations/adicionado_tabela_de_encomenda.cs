/*
 * Creates the dbo.EncomendaPublica table, keyed by the identity id_local and linked to
 * dbo.Ocorrencia through ocorrencia_id_local. Down removes it step by step in reverse.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class adicionado_tabela_de_encomenda : DbMigration
    {
        public override void Up()
        {
            // Only the delivery and exit times, the two signatures and the two type ids may be
            // null. The unique index stops two rows from sharing an encomenda_publica value, and
            // the second index covers the foreign-key column.
            CreateTable(
                "dbo.EncomendaPublica",
                c => new
                    {
                        id_local = c.Int(nullable: false, identity: true),
                        ocorrencia_id_local = c.Int(nullable: false),
                        data_hora_chegada = c.DateTime(nullable: false),
                        data_hora_entrega = c.DateTime(),
                        data_hora_saida = c.DateTime(),
                        encomenda_publica = c.Int(nullable: false),
                        assinatura_saida = c.String(),
                        assinatura_entrada = c.String(),
                        status_encomenda = c.Int(nullable: false),
                        tipo_encomenda_id = c.Int(),
                        tipo_embalagem_id = c.Int(),
                    })
                .PrimaryKey(t => t.id_local)
                .ForeignKey("dbo.Ocorrencia", t => t.ocorrencia_id_local)
                .Index(t => t.encomenda_publica, unique: true)
                .Index(t => t.ocorrencia_id_local);
            
        }
        
        public override void Down()
        {
            // Removes the foreign key and both indexes before DropTable, undoing the creation
            // steps in reverse order.
            DropForeignKey("dbo.EncomendaPublica", "ocorrencia_id_local", "dbo.Ocorrencia");
            DropIndex("dbo.EncomendaPublica", new[] { "ocorrencia_id_local" });
            DropIndex("dbo.EncomendaPublica", new[] { "encomenda_publica" });
            DropTable("dbo.EncomendaPublica");
        }
    }
}
