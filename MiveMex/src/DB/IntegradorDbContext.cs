using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Web;
using System.Data.Entity;
using MiveMex.DB.Model;

namespace MiveMex.DB
{
    /// <summary>
    /// Each instance opens its own Npgsql connection, and the context owns and disposes it because
    /// the base constructor receives true.
    /// </summary>
    public class IntegradorDbContext : DbContext
    {
        static IntegradorDbContext()
        {
            EFConfiguration.RegistrarProvedor();
        }

        public IntegradorDbContext() : base(getEFConnectionString(), true)
        { }

        private static System.Data.Common.DbConnection getEFConnectionString()
        {
            var connection = System.Data.Common.DbProviderFactories.GetFactory("Npgsql").CreateConnection();
            // The pool settings are appended to the base string here only. The migration lock
            // builds its own string from the same base without pooling.
            connection.ConnectionString = ObterConnectionStringBase() + "Pooling=true;MinPoolSize=5;MaxPoolSize=50;";
            return connection;
        }

        /// <summary>
        /// Monta a string de conexão a partir do JSON de configuração. Usado também pelo lock de migração.
        /// </summary>
        internal static string ObterConnectionStringBase()
        {
            var connectionString = Util.ReadFromJsonFile<Support.DataBase.ConnectionStringJson>(GlobalVariables.CONNECTION_STRING_PATH);

            return "Server=" + connectionString.Server + "; Port=" + connectionString.Port + "; User Id=" + connectionString.UserId + ";" + "Password=" + connectionString.Password + ";" + "Database=" + connectionString.Database + ";";
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Without this convention the table names would be pluralized and would no longer
            // match the existing schema.
            modelBuilder.Conventions.Remove<System.Data.Entity.ModelConfiguration.Conventions.PluralizingTableNameConvention>();
            // The initializer is registered while the model is being built, so it runs before the
            // first query of each process.
            Database.SetInitializer<IntegradorDbContext>(new IntegradorInitializer(modelBuilder));
        }

        public DbSet<Parametro> Parametro { get; set; }

        public DbSet<Bloco> Bloco { get; set; }

        public DbSet<Unidade> Unidade { get; set; }

        public DbSet<Pessoa> Pessoa { get; set; }

        public DbSet<Morador> Morador { get; set; }

        public DbSet<Veiculo> Veiculo { get; set; }

        public DbSet<Visitante> Visitante { get; set; }

        public DbSet<Estado> Estado { get; set; }

        public DbSet<AutorizacaoAcesso> AutorizacaoAcesso { get; set; }

        public DbSet<Ocorrencia> Ocorrencia { get; set; }

        public DbSet<Log> Log { get; set; }

        public DbSet<Dispositivo> Dispositivo { get; set; }

        public DbSet<Modulo> Modulo { get; set; }

        public DbSet<Grupo> Grupo { get; set; }

        public DbSet<Receptor> Receptor { get; set; }

        public DbSet<ReceptorSaida> ReceptorSaida { get; set; }

        public DbSet<ReceptorSaidaGrupo> ReceptorSaidaGrupo { get; set; }

        public DbSet<ReceptorSaidaBloco> ReceptorSaidaBloco { get; set; }

        public DbSet<ReceptorSaidaArea> ReceptorSaidaArea { get; set; }

        public DbSet<VeiculoCor> VeiculoCor { get; set; }

        public DbSet<VeiculoMarca> VeiculoMarca { get; set; }

        public DbSet<VeiculoTipo> VeiculoTipo { get; set; }

        public DbSet<VeiculoModelo> VeiculoModelo { get; set; }

        public DbSet<ModuloTipo> ModuloTipo { get; set; }

        public DbSet<DispositivoTipo> DispositivoTipo { get; set; }

        public DbSet<MoradorTipo> MoradorTipo { get; set; }

        public DbSet<VisitanteTipo> VisitanteTipo { get; set; }

        public DbSet<Condominio> Condominio { get; set; }

        public DbSet<DispositivoModulo> DispositivoModulo { get; set; }

        public DbSet<Evento> Evento { get; set; }

        public DbSet<Camera> Camera { get; set; }

        public DbSet<BotaoVirtual> BotaoVirtual { get; set; }
        
        public DbSet<MoradorModulo> MoradorModulo { get; set; }

        public DbSet<ControleVagaLog> ControleVagaLog { get; set; }

        public DbSet<Permissao> Permissao { get; set; }

        public DbSet<ModuloModelo> ModuloModelo { get; set; }
       
        public DbSet<ModuloFabricante> moduloFabricante { get; set; }

        public DbSet<SincronismoRetroativo> sincronismoRetroativo { get; set; }

        public DbSet<ZonaTempo> ZonaTempo { get; set; }

        public DbSet<Pais> Pais { get; set; }

        public DbSet<Galeria> Galeria { get; set; }

        public DbSet<UnidadeOcupante> UnidadeOcupante { get; set; }

        public DbSet<FilaBravas> FilaBravas { get; set; }

        public DbSet<Client> Client { get; set; }

        public DbSet<Area> Area { get; set; }

        public DbSet<Passagem> Passagem { get; set; }

        public DbSet<EventoExibicao> EventoExibicao { get; set; }

        public DbSet<CondominioRelacionado> CondominioRelacionado { get; set; }

        public DbSet<VisitanteDestino> VisitanteDestino { get; set; }

        public DbSet<Reserva> Reserva { get; set; }

        public DbSet<ModeloDispositivoTipo> ModeloDispositivoTipo { get; set; }
        
        public DbSet<ModuloHistorico> ModuloHistorico { get; set; }
       
        public DbSet<EncomendaPublica> EncomendaPublica { get; set; }

        public DbSet<EntregaEtiqueta> EntregaEtiqueta { get; set; }
    }

    public class IntegradorInitializer : MigrateDatabaseToLatestVersion<IntegradorDbContext, Migrations.Configuration>
    {
        /// <summary>
        /// The model builder argument is ignored. Both constructors only call the base constructor.
        /// </summary>
        public IntegradorInitializer(System.Data.Entity.DbModelBuilder modelBuilder) : base() { }
        public IntegradorInitializer(System.Data.Entity.DbModelBuilder modelBuilder, bool nullByteFileMeansNotExisting) : base() { }

        /// <summary>
        /// Chave fixa do advisory lock de migração. Qualquer valor distinto de outras
        /// operações no mesmo banco serve; o importante é que todo processo que inicie o
        /// EF (OperadorIntegradorZENMEZO, ServicoListener, ServicoEventoZenmezo) use o mesmo valor.
        /// </summary>
        private const long CHAVE_LOCK_MIGRACAO = 774411001;

        /// <summary>
        /// Tempo máximo (em minutos) aguardando a conclusão da migração feita por outro processo.
        /// Acima disso algo está travado e o processo prossegue (e falha registrando no log).
        /// </summary>
        private static readonly TimeSpan TEMPO_MAXIMO_ESPERA_LOCK = TimeSpan.FromMinutes(10);

        /// <summary>
        /// Executa a migração por baixo de um advisory lock do PostgreSQL (pg_try_advisory_lock).
        ///
        /// O integrador roda em várias entidades (OperadorIntegradorZENMEZO, ServicoListener e
        /// ServicoEventoZenmezo) e cada processo cria seu primeiro IntegradorDbContext em
        /// paralelo. Sem lock, vários processos tentavam aplicar a mesma migração ao mesmo
        /// tempo; um detectava que outro já aplicara e abandonava com
        /// "Another migration was already applied to this database..." — instável.
        ///
        /// Com o lock, só um processo executa a migração por vez. Os demais aguardam e, ao
        /// obter o lock, a migração já consta no banco e é apenas idempotente. O lock é
        /// liberado quando a sessão/conexão encerra, inclusive se o processo morrer.
        /// </summary>
        public override void InitializeDatabase(IntegradorDbContext context)
        {
            // The lock is tied to this connection's session, so the connection has to stay open
            // until the unlock runs.
            Npgsql.NpgsqlConnection lockConnection = null;
            bool lockAdquirido = false;

            // Any failure while getting the lock is logged and does not stop startup. The
            // migration still runs, only without mutual exclusion.
            try
            {
                var connectionString = IntegradorDbContext.ObterConnectionStringBase();

                // A conexão do lock fica aberta (fora do pool, sem Pooling) durante toda a
                // migração para segurar o lock de sessão.
                lockConnection = new Npgsql.NpgsqlConnection(connectionString + "Pooling=false;");
                lockConnection.Open();

                lockAdquirido = AguardarLockMigracao(lockConnection);

                if (!lockAdquirido)
                {
                    System.Diagnostics.Trace.WriteLine("IntegradorInitializer - lock de migração não obtido em " + TEMPO_MAXIMO_ESPERA_LOCK + "; seguindo sem lock.");
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine("IntegradorInitializer - não foi possível obter o lock de migração: " + ex.Message);
            }

            try
            {
                // Na prática só um processo executa a migração: os que aguardaram o lock
                // abrem o contexto depois, quando o inicializador já rodou.
                base.InitializeDatabase(context);
            }
            finally
            {
                // The connection is disposed even when the unlock fails, and closing the session
                // releases any advisory lock it still holds.
                if (lockConnection != null)
                {
                    if (lockAdquirido)
                    {
                        try
                        {
                            using (var unlockCommand = new Npgsql.NpgsqlCommand("SELECT pg_advisory_unlock(" + CHAVE_LOCK_MIGRACAO + ")", lockConnection))
                            {
                                unlockCommand.ExecuteNonQuery();
                            }
                        }
                        catch (Exception ex)
                        {
                            System.Diagnostics.Trace.WriteLine("IntegradorInitializer - falha ao liberar o lock de migração: " + ex.Message);
                        }
                    }

                    lockConnection.Dispose();
                }
            }
        }

        /// <summary>
        /// Polls pg_try_advisory_lock once per second until it succeeds or ten minutes pass. It
        /// returns true when the lock is held and false when the time runs out.
        /// </summary>
        private static bool AguardarLockMigracao(Npgsql.NpgsqlConnection conexao)
        {
            var prazoFinal = DateTime.Now + TEMPO_MAXIMO_ESPERA_LOCK;

            while (true)
            {
                using (var comando = new Npgsql.NpgsqlCommand("SELECT pg_try_advisory_lock(" + CHAVE_LOCK_MIGRACAO + ")", conexao))
                {
                    if (Convert.ToBoolean(comando.ExecuteScalar()))
                    {
                        return true;
                    }
                }

                // The deadline is checked only after a failed attempt, so at least one try is
                // always made.
                if (DateTime.Now >= prazoFinal)
                {
                    return false;
                }

                // Outro processo segura o lock apenas durante a migração (segundos); espera curta.
                System.Threading.Thread.Sleep(1000);
            }
        }
    }
}
