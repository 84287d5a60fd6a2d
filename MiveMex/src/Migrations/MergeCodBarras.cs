/*
 * An Entity Framework 6 code-first migration that changes the database schema in both directions.
 * Up creates the DispositivoControlId table, linked to the Morador and Visitante tables. It then
 * adds columns to the Modulo, Dispositivo and Grupo tables. Down removes those same objects, so
 * that the schema returns to its earlier state.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class MergeCodBarras : DbMigration
    {
        public override void Up()
        {
            // The table's key is id_local, an identity column. Both foreign key columns are
            // nullable, so a row may point to a resident, a visitor, both or neither. Each foreign
            // key column gets its own index. The tables dbo.Morador and dbo.Visitante must already
            // exist before this step runs.
            CreateTable(
                "dbo.DispositivoControlId",
                c => new
                    {
                        id_local = c.Int(nullable: false, identity: true),
                        morador_id_local = c.Int(),
                        visitante_id_local = c.Int(),
                        tipo_local = c.Int(),
                        estado_local = c.Int(),
                        receber_disp = c.Int(),
                        id = c.Long(nullable: false),
                        sync_id = c.DateTime(nullable: false),
                        id_servidor = c.DateTime(),
                        resultado = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.id_local)
                .ForeignKey("dbo.Morador", t => t.morador_id_local)
                .ForeignKey("dbo.Visitante", t => t.visitante_id_local)
                .Index(t => t.morador_id_local)
                .Index(t => t.visitante_id_local);
            
            // Every column added to Modulo accepts nulls, so rows that already exist need no value
            // for them.
            AddColumn("dbo.Modulo", "login", c => c.String());
            AddColumn("dbo.Modulo", "senha", c => c.String());
            AddColumn("dbo.Modulo", "servidor_ip", c => c.String());
            AddColumn("dbo.Modulo", "servidor_porta", c => c.Int());
            AddColumn("dbo.Modulo", "servidor_id", c => c.Long());
            AddColumn("dbo.Modulo", "public_key", c => c.String());
            AddColumn("dbo.Modulo", "modelo", c => c.Int());
            AddColumn("dbo.Dispositivo", "qualidade_fingerprint1", c => c.Int());
            AddColumn("dbo.Dispositivo", "qualidade_fingerprint2", c => c.Int());
            AddColumn("dbo.Dispositivo", "fingerprint_id", c => c.Int());
            // This is the only added column declared non-nullable.
            AddColumn("dbo.Grupo", "equipamento_fabricante", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            // The foreign keys and indexes are dropped before the added columns and before the
            // table itself.
            DropForeignKey("dbo.DispositivoControlId", "visitante_id_local", "dbo.Visitante");
            DropForeignKey("dbo.DispositivoControlId", "morador_id_local", "dbo.Morador");
            DropIndex("dbo.DispositivoControlId", new[] { "visitante_id_local" });
            DropIndex("dbo.DispositivoControlId", new[] { "morador_id_local" });
            DropColumn("dbo.Grupo", "equipamento_fabricante");
            DropColumn("dbo.Dispositivo", "fingerprint_id");
            DropColumn("dbo.Dispositivo", "qualidade_fingerprint2");
            DropColumn("dbo.Dispositivo", "qualidade_fingerprint1");
            DropColumn("dbo.Modulo", "modelo");
            DropColumn("dbo.Modulo", "public_key");
            DropColumn("dbo.Modulo", "servidor_id");
            DropColumn("dbo.Modulo", "servidor_porta");
            DropColumn("dbo.Modulo", "servidor_ip");
            DropColumn("dbo.Modulo", "senha");
            DropColumn("dbo.Modulo", "login");
            // The table goes last, after its constraints have been removed.
            DropTable("dbo.DispositivoControlId");
        }
    }
}
