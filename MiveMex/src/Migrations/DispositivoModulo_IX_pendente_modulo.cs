namespace MiveMex.Migrations
{
    using System;
    using System.CodeDom.Compiler;
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;

    [GeneratedCode("EntityFramework.Migrations", "6.4.4")]
    public sealed class DispositivoModulo_IX_pendente_modulo : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(DispositivoModulo_IX_pendente_modulo));

        public override void Up()
        {
            // Index parcial sobre (modulo_id, dispositivo_id_local) filtrado por status=1.
            // Idempotente (IF NOT EXISTS) -> seguro re-rodar.
            Sql(@"
        DO $$
        BEGIN
          IF NOT EXISTS (SELECT 1 FROM pg_class c JOIN pg_namespace n ON n.oid = c.relnamespace
                         WHERE n.nspname = 'dbo' AND c.relname = 'DispositivoModulo_IX_pendente_modulo') THEN
            CREATE INDEX ""DispositivoModulo_IX_pendente_modulo""
              ON dbo.""DispositivoModulo"" (modulo_id, dispositivo_id_local)
              WHERE status = 1;
          END IF;
        END $$;");
            Sql(@"ANALYZE dbo.""DispositivoModulo"";");
            Sql(@"ANALYZE dbo.""Dispositivo"";");
        }

        public override void Down()
        {
            Sql(@"DROP INDEX IF EXISTS dbo.""DispositivoModulo_IX_pendente_modulo"";");
        }

        string IMigrationMetadata.Id
        {
            get { return "202610221200000_DispositivoModulo_IX_pendente_modulo"; }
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
