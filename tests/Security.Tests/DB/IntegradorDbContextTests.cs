/*
 * Runs the program's database code against a freshly created PostgreSQL database. The BancoVazio
 * fixture creates the database, writes a connection file pointing at it, and points the program's
 * global path there; on disposal it drops both. The test class receives that fixture, so its three
 * tests share one database in whatever order xUnit runs them, each with its own keys (condominium
 * 1 or 2, credential type 5 or 3). Every test opens IntegradorDbContext with no arguments, so it
 * reaches the fixture's database only through that global path.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Migrations;
using System.IO;
using System.Linq;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
using MiveMex.Support.DataBase;
using Newtonsoft.Json;
using Npgsql;
using Xunit;

namespace Security.Tests.DB
{
    /// <summary>
    /// Uma base nova e vazia por execução, no servidor que o connection_string.json de exemplo
    /// indica (MiveMex/Config); o programa a lê de GlobalVariables.CONNECTION_STRING_PATH.
    /// </summary>
    public class BancoVazio : IDisposable
    {
        /// <summary>
        /// A 12-character hex suffix, so the name needs no escaping inside the double quotes of
        /// CREATE and DROP DATABASE and differs for each fixture instance.
        /// </summary>
        public readonly string Database = "integrador_teste_" + Guid.NewGuid().ToString("N").Substring(0, 12);
        private readonly ConnectionStringJson exemplo;
        /// <summary>
        /// A per-instance temp file that holds the rewritten connection settings; Dispose deletes
        /// it.
        /// </summary>
        public readonly string Caminho = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "_connection_string.json");

        public BancoVazio() : this(true)
        {
        }

        /// <summary>Sem global, a base só passa a ser a do programa quando o teste troca o CONNECTION_STRING_PATH.</summary>
        protected BancoVazio(bool global)
        {
            // CallerFilePath gives the source file's path as it was at build time, so the search
            // starts in the test project's source folder and climbs parent folders until one holds
            // MiveMex/Config/connection_string.json; if none does, dir becomes null and the loop
            // throws.
            var dir = new DirectoryInfo(Path.GetDirectoryName(ArquivoFonte()));
            while (!File.Exists(Path.Combine(dir.FullName, "MiveMex", "Config", "connection_string.json")))
            {
                dir = dir.Parent;
            }
            exemplo = JsonConvert.DeserializeObject<ConnectionStringJson>(File.ReadAllText(Path.Combine(dir.FullName, "MiveMex", "Config", "connection_string.json")));
            // If CREATE fails, the constructor throws before any file is written or the global
            // path changes.
            Executar("CREATE DATABASE \"" + Database + "\"");
            // Only the database name changes; server, port and credentials stay those of the
            // example file.
            exemplo.Database = Database;
            File.WriteAllText(Caminho, JsonConvert.SerializeObject(exemplo));
            if (global) MiveMex.GlobalVariables.CONNECTION_STRING_PATH = Caminho;
        }

        private static string ArquivoFonte([System.Runtime.CompilerServices.CallerFilePath] string caminho = null)
        {
            return caminho;
        }

        public string ConnectionString(string database)
        {
            // Pooling is off, so connections opened through this string end their server session
            // on close instead of staying idle in a pool. Port must be numeric text, since
            // int.Parse throws otherwise.
            return new NpgsqlConnectionStringBuilder { Host = exemplo.Server, Port = int.Parse(exemplo.Port), Username = exemplo.UserId, Password = exemplo.Password, Database = database, Pooling = false }.ConnectionString;
        }

        private void Executar(string sql)
        {
            // Connects to the postgres maintenance database, since a session cannot drop the
            // database it is connected to, and the new database does not exist yet when it is
            // created.
            using (var conexao = new NpgsqlConnection(ConnectionString("postgres")))
            using (var comando = new NpgsqlCommand(sql, conexao))
            {
                conexao.Open();
                comando.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            // Clears pools that other code, such as the program's own contexts, may still hold on
            // the test database. WITH (FORCE) then ends any remaining sessions, and IF EXISTS
            // keeps disposal from failing when the database is already gone.
            NpgsqlConnection.ClearAllPools();
            Executar("DROP DATABASE IF EXISTS \"" + Database + "\" WITH (FORCE)");
            File.Delete(Caminho);
        }
    }

    // BancoVazio troca o CONNECTION_STRING_PATH global: as classes que o usam rodam uma de cada vez.
    [Collection("Banco de dados")]
    public class IntegradorDbContextTests : IClassFixture<BancoVazio>
    {
        /// <summary>
        /// The fixture is not used here. Asking for it makes xUnit build BancoVazio, and so create
        /// the database and set the global path, before the first test of the class runs.
        /// </summary>
        public IntegradorDbContextTests(BancoVazio banco)
        {
        }

        /// <summary>
        /// O inicializador do programa leva a base vazia ao esquema mais recente e os repositórios
        /// gravam e consultam morador com unidade, visitante com destino e eventos.
        /// </summary>
        [Fact]
        public void InicializadorMigraBaseVaziaERepositoriosGravamEConsultam()
        {
            using (var db = new IntegradorDbContext())
            {
                // With force false, Entity Framework runs the initializer only if it has not yet
                // run for this context type in the AppDomain; here that migrates the empty
                // database.
                db.Database.Initialize(false);
                // Having no pending migrations under the program's migration configuration shows
                // the database reached the latest one.
                Assert.Empty(new DbMigrator(new MiveMex.Migrations.Configuration()).GetPendingMigrations());
                // Nothing in the test inserts Estado rows, so these 27 come from initialization
                // itself.
                Assert.Equal(27, db.Estado.Count());

                db.Condominio.Add(new Condominio { condominio = 1, nome = "Residencial Teste" });
                db.Bloco.Add(new Bloco { bloco = 10, condominio_id = 1, nome = "Bloco A", ativo = true });
                db.MoradorTipo.Add(new MoradorTipo { morador_tipo = 1 });
                // Condominium, block and resident type are saved before units and residents, whose
                // foreign keys point at them.
                db.SaveChanges();

                var unidades = new BaseRepository<Unidade>(db);
                unidades.Add(new Unidade { unidade = 101, bloco_id = 10, nome = "101", cond = 1, ativo = true });
                unidades.Add(new Unidade { unidade = 102, bloco_id = 10, nome = "102", cond = 1, ativo = true });
                var moradores = new BaseRepository<Morador>(db);
                moradores.Add(new Morador { morador = 1, condominio_id = 1, unidade_id = 101, morador_tipo_id = 1, ativo = true, dt_insert = DateTime.Now });
                moradores.Add(new Morador { morador = 2, condominio_id = 1, unidade_id = 102, morador_tipo_id = 1, ativo = true, dt_insert = DateTime.Now });
                db.SaveChanges();

                var visitantes = new VisitanteRepository(db);
                var ana = new Visitante { nome = "Ana", condominio_id = 1 };
                var bruno = new Visitante { nome = "Bruno", condominio_id = 1 };
                visitantes.Add(ana);
                visitantes.Add(bruno);
                // Destinations and events read ana.id_local and bruno.id_local, so the visitors
                // are saved first and those values are read only after the save.
                db.SaveChanges();
                var destinos = new BaseRepository<VisitanteDestino>(db);
                destinos.Add(new VisitanteDestino { visitante_id_local = ana.id_local, destino_unidade_id = 101, dt_insert = DateTime.Now });
                destinos.Add(new VisitanteDestino { visitante_id_local = bruno.id_local, destino_unidade_id = 102, dt_insert = DateTime.Now });

                var eventos = new EventoRepository(db);
                eventos.Add(new Evento { tipo = 1, data = new DateTime(2026, 1, 2, 8, 0, 0), visitante_id_local = ana.id_local });
                eventos.Add(new Evento { tipo = 2, data = new DateTime(2026, 1, 2, 9, 30, 0), visitante_id_local = bruno.id_local });
                db.SaveChanges();
            }

            // A second context starts with an empty change tracker, so everything below is read
            // back from the database rather than from the objects added above.
            using (var db = new IntegradorDbContext())
            {
                // Filtering on bloco 10 keeps out residents that other tests of the shared
                // database might add; both residents live in units 101 and 102 of that block,
                // giving morador 1 then 2.
                var moradores = new BaseRepository<Morador>(db).List().Where(m => m.unidade.bloco_id == 10).OrderBy(m => m.morador).ToList();
                Assert.Equal(new int?[] { 1, 2 }, moradores.Select(m => m.morador));
                Assert.Equal("102", moradores[1].unidade.nome);

                // Trace: Bruno passes because his name starts with B, Ana because her destination
                // is unit 101; ordered by name that gives Ana then Bruno, with units 101 and 102.
                var visitas = new BaseRepository<VisitanteDestino>(db).List()
                    .Where(d => d.visitante.nome.StartsWith("B") || d.destino_unidade_id == 101)
                    .OrderBy(d => d.visitante.nome)
                    .Select(d => new { d.visitante.nome, d.destino_unidade_id })
                    .ToList();
                Assert.Equal(new[] { "Ana", "Bruno" }, visitas.Select(v => v.nome));
                Assert.Equal(new int?[] { 101, 102 }, visitas.Select(v => v.destino_unidade_id));

                // Both events fall on or after the filter's date; ordering by time descending puts
                // the later one, tipo 2, before tipo 1.
                var eventos = new EventoRepository(db).List().Where(e => e.data >= new DateTime(2026, 1, 2)).OrderByDescending(e => e.data).ToList();
                Assert.Equal(new int?[] { 2, 1 }, eventos.Select(e => e.tipo));
                // Carla and Davi from the other test belong to condominium 2, so only Ana and
                // Bruno count here.
                Assert.Equal(2, new VisitanteRepository(db).List().Count(v => v.condominio_id == 1));
            }
        }

        /// <summary>
        /// A consulta do controle de acesso separa as credenciais de visitante vencidas das que
        /// ainda valem e traz o destino de cada uma.
        /// </summary>
        [Fact]
        public void QueryControleAcessoSeparaExpiradasEAtivas()
        {
            using (var db = new IntegradorDbContext())
            {
                db.Condominio.Add(new Condominio { condominio = 2, nome = "Jardins" });
                db.CondominioRelacionado.Add(new CondominioRelacionado(2, "Jardins", "J", null, false, true));
                db.Bloco.Add(new Bloco { bloco = 20, condominio_id = 2, nome = "Torre 1", ativo = true });
                db.Unidade.Add(new Unidade { unidade = 201, bloco_id = 20, nome = "201", cond = 2, ativo = true });
                db.DispositivoTipo.Add(new DispositivoTipo { dispositivo_tipo = 5 });
                var carla = new Visitante { nome = "Carla", nome_busca = "carla", documento = "111", condominio_id = 2 };
                var davi = new Visitante { nome = "Davi", nome_busca = "davi", documento = "222", condominio_id = 2 };
                db.Visitante.Add(carla);
                db.Visitante.Add(davi);
                db.SaveChanges();
                var dispositivos = new BaseRepository<Dispositivo>(db);
                // Carla's credential runs from an hour ago to four hours ahead, so it is current;
                // Davi's ended a day ago, so his is the expired one.
                dispositivos.Add(new Dispositivo { condominio_id = 2, tipo_id = 5, serial = "C1", visitante_id_local = carla.id_local, unidade_id = 201, ativo = true, dentro_condominio = true, dt_inicio = DateTime.Now.AddHours(-1), dt_fim = DateTime.Now.AddHours(4), dt_insert = DateTime.Now });
                dispositivos.Add(new Dispositivo { condominio_id = 2, tipo_id = 5, serial = "D1", visitante_id_local = davi.id_local, unidade_id = 201, ativo = true, dentro_condominio = true, dt_inicio = DateTime.Now.AddDays(-2), dt_fim = DateTime.Now.AddDays(-1), dt_insert = DateTime.Now });
                db.SaveChanges();
            }
            // O início do programa carrega os condomínios visíveis, pelos quais a consulta filtra.
            Integrador.Controller.SetUpController.ExecutarPrimeirosPassos();

            using (var db = new IntegradorDbContext())
            {
                var expiradas = VisitanteRepository.QueryControleAcesso(dbContext: db, idConsulta: 2, condominio_pai: null, expirado: true).ToList();
                Assert.Equal("Davi", Assert.Single(expiradas).Nome);
                // The second form, called on the context, asks only for active credentials of
                // people inside the condominium and is expected to yield Carla's row with her
                // block, unit and condominium names.
                var ativas = db.QueryControleAcesso(2, null, mostrarSomenteAtivos: true, retornarSomenteDentroCondominio: true).ToList();
                var linha = Assert.Single(ativas);
                Assert.Equal(new object[] { "Carla", "Torre 1", "201", "Jardins" }, new object[] { linha.Nome, linha.BlocoNome, linha.UnidadeNome, linha.CondominioNome });
                // The searches CAR and 222 use data matching Carla's name and Davi's document;
                // between them they must find two rows.
                Assert.Equal(2, VisitanteRepository.QueryControleAcesso(db, 2, null, null, "CAR").Count() + VisitanteRepository.QueryControleAcesso(db, 2, null, null, "222").Count());
            }
        }

        /// <summary>
        /// Uma credencial repete o tipo e o serial de outra: o índice único que as migrações criam a recusa.
        /// </summary>
        [Fact]
        public void DispositivoDeMesmoTipoESerialEhRecusado()
        {
            using (var db = new IntegradorDbContext())
            {
                db.DispositivoTipo.Add(new DispositivoTipo { dispositivo_tipo = 3 });
                db.SaveChanges();
                var dispositivos = new BaseRepository<Dispositivo>(db);
                // Type 3 was saved just before, so the credentials' tipo_id has a row to refer to.
                dispositivos.Add(new Dispositivo { condominio_id = 1, tipo_id = 3, serial = "00AB12", ativo = true, dt_insert = DateTime.Now });
                db.SaveChanges();
                dispositivos.Add(new Dispositivo { condominio_id = 1, tipo_id = 3, serial = "00AB12", ativo = true, dt_insert = DateTime.Now });
                // The second row repeats tipo_id 3 and serial 00AB12 of the first, so the save
                // fails; 23505 is PostgreSQL's unique_violation state, read from the innermost
                // exception.
                var erro = Assert.Throws<DbUpdateException>(() => db.SaveChanges());
                Assert.Equal("23505", ((PostgresException)erro.GetBaseException()).SqlState);
            }
        }
    }
}
