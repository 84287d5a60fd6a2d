/*
 * Rolls back the database schema built by the initial Entity Framework 6 migration in three
 * phases: first the foreign keys it names, then the indexes it names, then the tables. Each
 * DbMigration Drop call only records an operation, and EF runs the recorded operations when this
 * migration is reverted. The explicit IMigrationMetadata members give EF the migration's identity
 * and model snapshots, with the target snapshot read from resources embedded alongside this
 * partial class. The phase order matters because a table still referenced by another table's
 * foreign key cannot be dropped.
 */
namespace MiveMex.Migrations
{
    using System.Data.Entity.Migrations;
    using System.Data.Entity.Migrations.Infrastructure;
    using System.Resources;
    
    public sealed partial class Initial : DbMigration, IMigrationMetadata
    {
        /// <summary>
        /// Resources are looked up under this class's full name, so Target only resolves if a
        /// matching resource set with a "Target" entry is embedded in the assembly.
        /// </summary>
        private readonly ResourceManager Resources = new ResourceManager(typeof(Initial));

        /// <summary>
        /// EF keys the migrations history table by this id and orders migrations by it; the leading
        /// digits make ids sort in creation order.
        /// </summary>
        string IMigrationMetadata.Id
        {
            get { return "201911081317393_Initial"; }
        }

        /// <summary>
        /// Returns null, so no prior model snapshot is supplied for this migration.
        /// </summary>
        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        /// <summary>
        /// Serialized model snapshot after this migration, read from resources on every access; EF
        /// compares it with the current model to find pending changes.
        /// </summary>
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        public override void Down()
        {
            // Each call names the dependent table, its foreign-key column and the principal table,
            // from which EF derives the constraint name; the ReceptorSaidaGrupo keys go first, so
            // ReceptorSaida and Grupo are no longer referenced from that table.
            DropForeignKey("dbo.ReceptorSaidaGrupo", "receptor_saida_id", "dbo.ReceptorSaida");
            DropForeignKey("dbo.ReceptorSaidaGrupo", "grupo_id", "dbo.Grupo");
            DropForeignKey("dbo.ReceptorSaida", "receptor_id", "dbo.Receptor");
            DropForeignKey("dbo.Receptor", "modulo_id", "dbo.Modulo");
            DropForeignKey("dbo.Ocorrencia", "visitante_id_local", "dbo.Visitante");
            DropForeignKey("dbo.Ocorrencia", "unidade_id", "dbo.Unidade");
            DropForeignKey("dbo.Ocorrencia", "morador_id_local", "dbo.Morador");
            DropForeignKey("dbo.Ocorrencia", "dispositivo_id_local", "dbo.Dispositivo");
            DropForeignKey("dbo.Log", "modulo_tipo_id", "dbo.ModuloTipo");
            DropForeignKey("dbo.DispositivoModulo", "modulo_id", "dbo.Modulo");
            DropForeignKey("dbo.Modulo", "modulo_tipo_id", "dbo.ModuloTipo");
            DropForeignKey("dbo.DispositivoModulo", "dispositivo_id_local", "dbo.Dispositivo");
            DropForeignKey("dbo.Dispositivo", "visitante_id_local", "dbo.Visitante");
            DropForeignKey("dbo.Dispositivo", "unidade_id", "dbo.Unidade");
            DropForeignKey("dbo.Dispositivo", "tipo_id", "dbo.DispositivoTipo");
            DropForeignKey("dbo.Dispositivo", "morador_id_local", "dbo.Morador");
            // Morador's link to Veiculo is removed before Veiculo's own links to its type, model,
            // make and colour tables, and VeiculoModelo's key to VeiculoMarca goes before that
            // table loses its own key to VeiculoTipo.
            DropForeignKey("dbo.Morador", "veiculo_id_local", "dbo.Veiculo");
            DropForeignKey("dbo.Veiculo", "tipo_id", "dbo.VeiculoTipo");
            DropForeignKey("dbo.Veiculo", "modelo_id", "dbo.VeiculoModelo");
            DropForeignKey("dbo.VeiculoModelo", "marca_id", "dbo.VeiculoMarca");
            DropForeignKey("dbo.Veiculo", "marca_id", "dbo.VeiculoMarca");
            DropForeignKey("dbo.VeiculoMarca", "tipo_id", "dbo.VeiculoTipo");
            DropForeignKey("dbo.Veiculo", "cor_id", "dbo.VeiculoCor");
            DropForeignKey("dbo.Morador", "unidade_id", "dbo.Unidade");
            DropForeignKey("dbo.Morador", "pessoa_id_local", "dbo.Pessoa");
            DropForeignKey("dbo.Morador", "morador_tipo_id", "dbo.MoradorTipo");
            DropForeignKey("dbo.Dispositivo", "modulo_tipo_id", "dbo.ModuloTipo");
            DropForeignKey("dbo.Dispositivo", "grupo_id", "dbo.Grupo");
            DropForeignKey("dbo.AutorizacaoAcesso", "visitante_id_local", "dbo.Visitante");
            DropForeignKey("dbo.Visitante", "visitante_tipo_id", "dbo.VisitanteTipo");
            DropForeignKey("dbo.Visitante", "ultima_visita_unidade_id", "dbo.Unidade");
            DropForeignKey("dbo.Visitante", "documento_uf_id", "dbo.Estado");
            DropForeignKey("dbo.AutorizacaoAcesso", "unidade_id", "dbo.Unidade");
            // Unidade's key is dropped last because Ocorrencia, Dispositivo, Morador, Visitante
            // and AutorizacaoAcesso all reference Unidade, and their keys are already gone above.
            DropForeignKey("dbo.Unidade", "bloco_id", "dbo.Bloco");
            // Indexes come after every constraint has been removed. Besides the foreign-key column
            // indexes, some tables also lose an index on a column that shares the table's name,
            // such as ocorrencia on Ocorrencia.
            DropIndex("dbo.ReceptorSaidaGrupo", new[] { "grupo_id" });
            DropIndex("dbo.ReceptorSaidaGrupo", new[] { "receptor_saida_id" });
            DropIndex("dbo.ReceptorSaida", new[] { "receptor_id" });
            DropIndex("dbo.Receptor", new[] { "modulo_id" });
            DropIndex("dbo.Ocorrencia", new[] { "dispositivo_id_local" });
            DropIndex("dbo.Ocorrencia", new[] { "morador_id_local" });
            DropIndex("dbo.Ocorrencia", new[] { "unidade_id" });
            DropIndex("dbo.Ocorrencia", new[] { "visitante_id_local" });
            DropIndex("dbo.Ocorrencia", new[] { "ocorrencia" });
            DropIndex("dbo.Log", new[] { "modulo_tipo_id" });
            DropIndex("dbo.Modulo", new[] { "modulo_tipo_id" });
            DropIndex("dbo.DispositivoModulo", new[] { "modulo_id" });
            DropIndex("dbo.DispositivoModulo", new[] { "dispositivo_id_local" });
            DropIndex("dbo.VeiculoModelo", new[] { "marca_id" });
            DropIndex("dbo.VeiculoMarca", new[] { "tipo_id" });
            DropIndex("dbo.Veiculo", new[] { "cor_id" });
            DropIndex("dbo.Veiculo", new[] { "modelo_id" });
            DropIndex("dbo.Veiculo", new[] { "marca_id" });
            DropIndex("dbo.Veiculo", new[] { "tipo_id" });
            DropIndex("dbo.Veiculo", new[] { "veiculo" });
            DropIndex("dbo.Pessoa", new[] { "pessoa" });
            DropIndex("dbo.Morador", new[] { "morador_tipo_id" });
            DropIndex("dbo.Morador", new[] { "unidade_id" });
            DropIndex("dbo.Morador", new[] { "veiculo_id_local" });
            DropIndex("dbo.Morador", new[] { "pessoa_id_local" });
            DropIndex("dbo.Morador", new[] { "morador" });
            DropIndex("dbo.Dispositivo", new[] { "grupo_id" });
            DropIndex("dbo.Dispositivo", new[] { "modulo_tipo_id" });
            DropIndex("dbo.Dispositivo", new[] { "tipo_id" });
            DropIndex("dbo.Dispositivo", new[] { "visitante_id_local" });
            DropIndex("dbo.Dispositivo", new[] { "unidade_id" });
            DropIndex("dbo.Dispositivo", new[] { "morador_id_local" });
            DropIndex("dbo.Dispositivo", new[] { "dispositivo" });
            DropIndex("dbo.Visitante", new[] { "visitante_tipo_id" });
            DropIndex("dbo.Visitante", new[] { "ultima_visita_unidade_id" });
            DropIndex("dbo.Visitante", new[] { "documento_uf_id" });
            DropIndex("dbo.Visitante", new[] { "visitante" });
            DropIndex("dbo.Unidade", new[] { "bloco_id" });
            DropIndex("dbo.AutorizacaoAcesso", new[] { "visitante_id_local" });
            DropIndex("dbo.AutorizacaoAcesso", new[] { "unidade_id" });
            DropIndex("dbo.AutorizacaoAcesso", new[] { "autorizacao_acesso" });
            // By this point no foreign key named above still links these tables, so the drop order
            // here is not constrained by those keys. Parametro, Condominio and Camera appear only
            // in this phase, with no key or index removed for them first.
            DropTable("dbo.ReceptorSaidaGrupo");
            DropTable("dbo.ReceptorSaida");
            DropTable("dbo.Receptor");
            DropTable("dbo.Parametro");
            DropTable("dbo.Ocorrencia");
            DropTable("dbo.Log");
            DropTable("dbo.Modulo");
            DropTable("dbo.DispositivoModulo");
            DropTable("dbo.DispositivoTipo");
            DropTable("dbo.VeiculoModelo");
            DropTable("dbo.VeiculoTipo");
            DropTable("dbo.VeiculoMarca");
            DropTable("dbo.VeiculoCor");
            DropTable("dbo.Veiculo");
            DropTable("dbo.Pessoa");
            DropTable("dbo.MoradorTipo");
            DropTable("dbo.Morador");
            DropTable("dbo.ModuloTipo");
            DropTable("dbo.Grupo");
            DropTable("dbo.Dispositivo");
            DropTable("dbo.Condominio");
            DropTable("dbo.Camera");
            DropTable("dbo.VisitanteTipo");
            DropTable("dbo.Estado");
            DropTable("dbo.Visitante");
            DropTable("dbo.Bloco");
            DropTable("dbo.Unidade");
            DropTable("dbo.AutorizacaoAcesso");
        }
    }
}
