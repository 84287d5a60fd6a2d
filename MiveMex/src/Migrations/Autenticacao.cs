using System;
using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace MiveMex.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.2.0-61023")]
    public sealed class Autenticacao : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(Autenticacao));

        public override void Up()
        {
            CreateTable(
                "dbo.Evento",
                c => new
                    {
                        id_local = c.Int(nullable: false, identity: true),
                        id_acesso = c.Int(nullable: false),
                        id_pessoa = c.Int(),
                        documentoNumero = c.String(),
                        processado = c.Int(nullable: false),
                        foto = c.String(),
                        timestamp = c.DateTime(nullable: false),
                        tipo_acesso = c.Int(nullable: false),
                        metodo_verificacao = c.Int(nullable: false),
                        id_midia = c.Int(nullable: false),
                        id_catraca = c.Int(nullable: false),
                        catraca_acao = c.Int(nullable: false),
                        NMEA_Time = c.String(),
                        NMEA_Latitude = c.Double(nullable: false),
                        NMEA_Longitude = c.Double(nullable: false),
                        NMEA_Altitude = c.Double(nullable: false),
                        NMEA_Errors = c.Int(),
                    })
                .PrimaryKey(t => t.id_local);
            
        }
        
        public override void Down()
        {
            DropTable("dbo.Evento");
        }

        string IMigrationMetadata.Id
        {
            get { return "202002061817507_Autenticacao"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
