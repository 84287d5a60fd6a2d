#pragma warning disable 1591

namespace MiveMex.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class VisitanteAreaContagem : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(VisitanteAreaContagem));
        
        string IMigrationMetadata.Id
        {
            get { return "202407111457585_VisitanteAreaContagem"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        
        public override void Up()
        {
            CreateTable(
                "dbo.Reserva",
                c => new
                    {
                        reserva = c.Int(nullable: false),
                        area = c.Int(),
                        morador_id_local = c.Int(nullable: false),
                        unidade_id = c.Int(),
                        qtd_convidados = c.Int(),
                        qtd_reservas = c.Int(),
                        tipo_id = c.Int(),
                        data_reserva = c.DateTime(nullable: false),
                        hora_reserva = c.DateTime(nullable: false),
                        usuario_id = c.Int(),
                        origem = c.Int(),
                        cancelada = c.Boolean(nullable: false),
                        id_condominio = c.Int(),
                        status = c.Int(),
                        dt_log = c.DateTime(),
                    })
                .PrimaryKey(t => t.reserva)
                .ForeignKey("dbo.Morador", t => t.morador_id_local)
                .ForeignKey("dbo.Unidade", t => t.unidade_id)
                .Index(t => t.unidade_id)
                .Index(t => t.morador_id_local);
            
            CreateTable(
                "dbo.VisitanteDestino",
                c => new
                    {
                        id_local = c.Int(nullable: false, identity: true),
                        visitante_destino = c.Int(),
                        destino_unidade_id = c.Int(),
                        destino_morador_id_local = c.Int(),
                        visitante_id_local = c.Int(),
                        visitante_tipo_seq = c.Int(),
                        destino_condominio_id = c.Int(),
                        destino_area_id = c.Int(),
                        area = c.Int(),
                        tipo_id = c.Int(),
                        visitante_documento = c.String(),
                        visitante_fim_da_validade = c.DateTime(),
                        visitante_inicio_da_validade = c.DateTime(),
                        visitante_url_foto = c.String(),
                        ativo = c.Boolean(nullable: false),
                        transacao_id = c.Int(),
                        reserva_id = c.Int(),
                        dt_log = c.DateTime(nullable: false),
                        dt_alteracao = c.DateTime(),
                        excluido = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.id_local)
                .ForeignKey("dbo.Condominio", t => t.destino_condominio_id)
                .ForeignKey("dbo.Morador", t => t.destino_morador_id_local)
                .ForeignKey("dbo.Unidade", t => t.destino_unidade_id)
                .ForeignKey("dbo.Visitante", t => t.visitante_id_local)
                .Index(t => t.visitante_destino, unique: true)
                .Index(t => t.visitante_id_local)
                .Index(t => t.destino_morador_id_local)
                .Index(t => t.destino_unidade_id)
                .Index(t => t.destino_condominio_id);
            
            AddColumn("dbo.Area", "cond", c => c.Int());
            AddColumn("dbo.Area", "ativo", c => c.Boolean(nullable: false));
            AddColumn("dbo.Area", "qtd_reserva_dia", c => c.Int());
            AddColumn("dbo.Area", "qtd_reserva_semana", c => c.Int());
            AddColumn("dbo.Area", "qtd_reserva_mes", c => c.Int());
            AddColumn("dbo.Area", "qtd_reserva_ano", c => c.Int());
            AddColumn("dbo.Area", "num_max_convidados", c => c.Int());
            AddColumn("dbo.AutorizacaoAcesso", "reserva_id", c => c.Int());
            AddColumn("dbo.VisitanteTipo", "area", c => c.Int());
            CreateIndex("dbo.AutorizacaoAcesso", "reserva_id");
            AddForeignKey("dbo.AutorizacaoAcesso", "reserva_id", "dbo.Reserva", "reserva");
        }
        
        public override void Down()
        {
            DropForeignKey("dbo.VisitanteDestino", "visitante_id_local", "dbo.Visitante");
            DropForeignKey("dbo.VisitanteDestino", "destino_unidade_id", "dbo.Unidade");
            DropForeignKey("dbo.VisitanteDestino", "destino_morador_id_local", "dbo.Morador");
            DropForeignKey("dbo.VisitanteDestino", "destino_condominio_id", "dbo.Condominio");
            DropForeignKey("dbo.AutorizacaoAcesso", "reserva_id", "dbo.Reserva");
            DropForeignKey("dbo.Reserva", "unidade_id", "dbo.Unidade");
            DropForeignKey("dbo.Reserva", "morador_id_local", "dbo.Morador");
            DropIndex("dbo.VisitanteDestino", new[] { "destino_condominio_id" });
            DropIndex("dbo.VisitanteDestino", new[] { "destino_unidade_id" });
            DropIndex("dbo.VisitanteDestino", new[] { "destino_morador_id_local" });
            DropIndex("dbo.VisitanteDestino", new[] { "visitante_id_local" });
            DropIndex("dbo.VisitanteDestino", new[] { "visitante_destino" });
            DropIndex("dbo.Reserva", new[] { "morador_id_local" });
            DropIndex("dbo.Reserva", new[] { "unidade_id" });
            DropIndex("dbo.AutorizacaoAcesso", new[] { "reserva_id" });
            DropColumn("dbo.VisitanteTipo", "area");
            DropColumn("dbo.AutorizacaoAcesso", "reserva_id");
            DropColumn("dbo.Area", "num_max_convidados");
            DropColumn("dbo.Area", "qtd_reserva_ano");
            DropColumn("dbo.Area", "qtd_reserva_mes");
            DropColumn("dbo.Area", "qtd_reserva_semana");
            DropColumn("dbo.Area", "qtd_reserva_dia");
            DropColumn("dbo.Area", "ativo");
            DropColumn("dbo.Area", "cond");
            DropTable("dbo.VisitanteDestino");
            DropTable("dbo.Reserva");
        }
    }
}
