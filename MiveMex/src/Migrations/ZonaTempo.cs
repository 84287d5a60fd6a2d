/*
 * Creates and removes the dbo.ZonaTempo table, whose rows reference dbo.Grupo and dbo.Visitante
 * and hold time, flag and date columns. Up builds the table, keys and indexes in one chained call.
 * Down takes them apart in reverse order, so nothing is dropped while something still references
 * it.
 */
namespace MiveMex.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class ZonaTempo : DbMigration
    {
        public override void Up()
        {
            // id_local is an identity primary key, and alocador_id, alocador_tipo and d_modif are
            // the only nullable columns. With cascade delete, removing a Grupo or Visitante row
            // also removes its ZonaTempo rows.
            CreateTable(
                "dbo.ZonaTempo",
                c => new
                    {
                        id_local = c.Int(nullable: false, identity: true),
                        grupo_id = c.Int(nullable: false),
                        visitante_id_local = c.Int(nullable: false),
                        alocador_id = c.Int(),
                        alocador_tipo = c.Int(),
                        zona_tempo = c.Int(nullable: false),
                        zona_hora_entrada = c.Time(nullable: false, precision: 6),
                        zona_hora_saida = c.Time(nullable: false, precision: 6),
                        is_ativo = c.Boolean(nullable: false),
                        is_anfitriao = c.Boolean(nullable: false),
                        is_prestador = c.Boolean(nullable: false),
                        is_ocupando_zona = c.Boolean(nullable: false),
                        is_entrada_perimetro = c.Boolean(nullable: false),
                        is_primeira_entrada_perimetro = c.Boolean(nullable: false),
                        d_cria = c.DateTime(nullable: false),
                        d_modif = c.DateTime(),
                        robo = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.id_local)
                .ForeignKey("dbo.Grupo", t => t.grupo_id, cascadeDelete: true)
                .ForeignKey("dbo.Visitante", t => t.visitante_id_local, cascadeDelete: true)
                .Index(t => t.zona_tempo)
                .Index(t => t.grupo_id)
                .Index(t => t.visitante_id_local);
            
        }
        
        public override void Down()
        {
            // The foreign keys are dropped first, because their indexes cannot be dropped while
            // the constraints still use them.
            DropForeignKey("dbo.ZonaTempo", "visitante_id_local", "dbo.Visitante");
            DropForeignKey("dbo.ZonaTempo", "grupo_id", "dbo.Grupo");
            DropIndex("dbo.ZonaTempo", new[] { "visitante_id_local" });
            DropIndex("dbo.ZonaTempo", new[] { "grupo_id" });
            DropIndex("dbo.ZonaTempo", new[] { "zona_tempo" });
            DropTable("dbo.ZonaTempo");
        }
    }
}
