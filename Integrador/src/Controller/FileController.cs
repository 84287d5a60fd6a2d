/*
 * Looks up the reservations in force for an area and runs the automatic database backup and file
 * cleanup routines. The backup reads the connection settings, compares free disk space with the
 * database size, runs pg_dump into the backup folder and then keeps only the newest three backup
 * files. The cleanup walks the photo and recording folders and deletes old files in batches of up
 * to one hundred, each batch deleted in parallel. A separate check reports to the web when the
 * drive holding the application has 10 GB or less free. Failures in the backup, cleanup and disk
 * check are logged or swallowed rather than thrown to the caller.
 */
using Integrador.Utility;
using MiveMex;
using MiveMex.Enumeration;
using MiveMex.Support.DataBase;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;

namespace Integrador.Controller
{
    /// <summary>
    /// Static query helper for reservations; each call opens its own database context and disposes
    /// it before returning.
    /// </summary>
    public static class ReservaController
    {
        /// <summary>
        /// Obtém todas as reservas em vigência para uma área específica no momento atual.
        /// </summary>
        /// <param name="areaId">ID da área</param>
        /// <returns>Lista de reservas ativas para a área</returns>
        public static List<MiveMex.DB.Model.Reserva> GetAllReservasAreaNow(int areaId)
        {
            using (var ctx = new MiveMex.DB.IntegradorDbContext())
            {
                // The day alone is compared against truncated reservation dates, while the full
                // timestamp below is compared against exact start and end times.
                var dateNow = DateTime.Now.Date;
                var timespanNow = DateTime.Now;
                var area = ctx.Area.FirstOrDefault(x => x.area == areaId);

                // An unknown area yields null, whereas a known area with no matching reservations
                // yields an empty list; callers must handle both.
                if (area == null)
                {
                    return null;
                }
                List<MiveMex.DB.Model.Reserva> reservas = new List<MiveMex.DB.Model.Reserva>();
                // The area's period type picks the comparison: type 1 matches on calendar day
                // only, type 2 on the exact moment, and type 0 requires both. A reservation from
                // 10:00 to 12:00 today, queried at 14:00, is returned for type 1 but not for types
                // 0 or 2. Any other type leaves the list empty.
                if (area.periodo_tipo == 1)
                {
                    reservas = ctx.Reserva
                              .Where(x => x.area == areaId &&
                                          System.Data.Entity.DbFunctions.TruncateTime(x.dt_inicio) <= dateNow && System.Data.Entity.DbFunctions.TruncateTime(x.dt_fim) >= dateNow &&
                                           x.ativo &&
                                           (x.status == 2 || x.status == 4))
                              .ToList();
                }
                else if (area.periodo_tipo == 0)
                {
                    reservas = ctx.Reserva
                            .Where(x => x.area == areaId &&
                                        System.Data.Entity.DbFunctions.TruncateTime(x.dt_inicio) <= dateNow && System.Data.Entity.DbFunctions.TruncateTime(x.dt_fim) >= dateNow &&
                                         x.dt_inicio <= timespanNow && x.dt_fim >= timespanNow &&
                                         x.ativo &&
                                         (x.status == 2 || x.status == 4))
                            .ToList();
                }
                else if (area.periodo_tipo == 2)
                {
                    reservas = ctx.Reserva
                             .Where(x => x.area == areaId &&
                                          x.dt_inicio <= timespanNow && x.dt_fim >= timespanNow &&
                                         x.ativo &&
                                         (x.status == 2 || x.status == 4))
                             .ToList();
                }

                // When at least one status-4 reservation is found, the status-2 ones are dropped;
                // otherwise all status-2 matches are returned.
                if (reservas.Any(x => x.status == 4))
                {
                    reservas = reservas.Where(x => x.status == 4).ToList();
                }
                return reservas;
            }
        }
    }

    public class FileController
    {
        /// <summary>
        /// Every failure is logged rather than thrown, so the caller gets no signal; the log is the
        /// only record of whether a backup was produced.
        /// </summary>
        public static void ExecutarRotinaBackupAutomatico()
        {
            try
            {
                var connection = MiveMex.Util.ReadFromJsonFile<ConnectionStringJson>(GlobalVariables.CONNECTION_STRING_PATH);

                if (connection == null)
                {
                    RegistrarErro("Configuração de conexão não encontrada.");
                    return;
                }
                // The host is fixed to the local machine; only port, database, user and password
                // come from the configuration file.
                string host = "localhost";
                string port = connection.Port.ToString();
                string database = connection.Database;
                string username = connection.UserId;
                string password = connection.Password;
                string pastaBackup = GlobalVariables.BACKUP_PATH;

                // This connection string is used only to ask the server for the database size;
                // pg_dump gets the same values as separate arguments.
                string connectionString =
                     $"Host={host};Port={port};Database={database};Username={username};Password={password}";

                // The free-space check runs before pg_dump, so a full disk skips the backup
                // instead of leaving a partial file. An error during the check is rethrown and
                // logged below as a backup error.
                if (!TemEspacoParaBackup(connectionString))
                {
                    RegistrarInformacao("Backup automático não executado: espaço em disco insuficiente.");
                    return;
                }

                bool sucesso = ExecutarPgDump(
                    host: host,
                    port: port,
                    database: database,
                    username: username,
                    password: password,
                    pastaDestino: pastaBackup,
                    excluirTabela: "dbo.\"Galeria\"");

                if (!sucesso)
                {
                    RegistrarErro("Erro ao gerar backup automático: pg_dump retornou falha.");
                    return;
                }

                // Pruning runs only after pg_dump succeeded and the file was confirmed, so a
                // failed run never removes older good backups.
                ManterUltimosBackups(pastaBackup, database, 3);

                RegistrarInformacao("Backup automático gerado com sucesso.");
            }
            catch (Exception ex)
            {
                RegistrarErro("Erro ao gerar backup automático: " + ex.Message + " ---- " + ex.StackTrace);
            }
        }
        /// <summary>
        /// Measures the drive holding the application's base directory, not the backup folder. With
        /// the default 1.2 margin, a 5 GB database needs more than 6 GB free. A missing root or a
        /// drive that is not ready counts as not enough space.
        /// </summary>
        private static bool TemEspacoParaBackup(
      string connectionString,
      double margemSeguranca = 1.2)
        {
            try
            {
                string raizDisco = Path.GetPathRoot(AppDomain.CurrentDomain.BaseDirectory);

                if (string.IsNullOrWhiteSpace(raizDisco))
                {
                    return false;
                }

                var drive = new DriveInfo(raizDisco);

                if (!drive.IsReady)
                {
                    return false;
                }

                long espacoLivre = drive.AvailableFreeSpace;
                // Opens a database connection, so a server that cannot be reached throws here and
                // the backup is logged as an error.
                long tamanhoBanco = ObterTamanhoBancoBytes(connectionString);

                // Espaço estimado para o backup + margem de segurança
                long espacoNecessario = (long)(tamanhoBanco * margemSeguranca);

                // Strictly greater: free space exactly equal to the needed amount still skips the
                // backup.
                return espacoLivre > espacoNecessario;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Asks PostgreSQL for the on-disk size of the database the connection points to. A null
        /// result becomes 0, which makes any positive free space pass the check.
        /// </summary>
        private static long ObterTamanhoBancoBytes(string connectionString)
        {
            using (var conn = new NpgsqlConnection(connectionString))
            {
                conn.Open();

                using (var cmd = new NpgsqlCommand(
                    "SELECT pg_database_size(current_database())", conn))
                {
                    object result = cmd.ExecuteScalar();

                    if (result == null || result == DBNull.Value)
                    {
                        return 0;
                    }

                    return Convert.ToInt64(result);
                }
            }
        }

        private static bool ExecutarPgDump(
            string host,
            string port,
            string database,
            string username,
            string password,
            string pastaDestino,
            string excluirTabela = null)
        {
            // The drive letter comes from Util.ObterLetraDodiretorio; the rest of the path is
            // fixed, and a missing executable throws, which the caller logs.
            string pgDumpPath = "" + Integrador.Utility.Util.ObterLetraDodiretorio() + ":\\Program Files (x86)\\PostgreSQL\\10\\bin\\pg_dump.exe";

            if (!File.Exists(pgDumpPath))
            {
                throw new FileNotFoundException("pg_dump.exe não encontrado.", pgDumpPath);
            }

            if (!Directory.Exists(pastaDestino))
            {
                Directory.CreateDirectory(pastaDestino);
            }

            // The timestamp is fixed width with the year first, so sorting names as text also
            // sorts them by time; ManterUltimosBackups relies on this to find the newest files.
            string nomeArquivo = $"{database}_{DateTime.Now:yyyyMMdd_HHmmss}.backup";
            string caminhoArquivo = Path.Combine(pastaDestino, nomeArquivo);

            var args = new StringBuilder();
            args.Append($"--host \"{host}\" ");
            args.Append($"--port {port} ");
            args.Append($"--username \"{EscaparArgumento(username)}\" ");
            args.Append($"--format tar ");

            if (!string.IsNullOrWhiteSpace(excluirTabela))
            {
                // The table name is wrapped in quotes and its own inner quotes are escaped, so
                // the quotes around Galeria reach pg_dump and keep its case.
                args.Append($"--exclude-table \"{EscaparArgumento(excluirTabela)}\" ");
            }

            args.Append($"--file \"{caminhoArquivo}\" ");
            args.Append($"\"{EscaparArgumento(database)}\"");

            var startInfo = new ProcessStartInfo
            {
                FileName = pgDumpPath,
                Arguments = args.ToString(),
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                CreateNoWindow = true
            };

            // pg_dump reads the password from PGPASSWORD, so it never prompts on the hidden
            // console, and the password stays out of the argument string.
            startInfo.EnvironmentVariables["PGPASSWORD"] = password;

            using (var process = new Process())
            {
                process.StartInfo = startInfo;
                process.Start();

                // Both output streams are read completely before waiting for exit; the exit code
                // is read only after WaitForExit returns.
                string saidaPadrao = process.StandardOutput.ReadToEnd();
                string saidaErro = process.StandardError.ReadToEnd();

                process.WaitForExit();

                if (!string.IsNullOrWhiteSpace(saidaPadrao))
                {
                    RegistrarInformacao("Saída pg_dump: " + saidaPadrao);
                }

                if (process.ExitCode != 0)
                {
                    RegistrarErro($"pg_dump falhou. ExitCode={process.ExitCode}. Erro: {saidaErro}");
                    return false;
                }

                // A zero exit code alone is not trusted; the output file must also exist before
                // the backup counts as done.
                if (!File.Exists(caminhoArquivo))
                {
                    RegistrarErro("pg_dump finalizou sem erro, mas o arquivo não foi encontrado em: " + caminhoArquivo);
                    return false;
                }

                RegistrarInformacao("Backup criado em: " + caminhoArquivo);
                return true;
            }
        }

        /// <summary>
        /// Null becomes an empty string, and each double quote becomes backslash-quote so it stays
        /// literal inside a quoted Windows command-line argument; dbo."Galeria" becomes
        /// dbo.\"Galeria\".
        /// </summary>
        private static string EscaparArgumento(string valor)
        {
            return (valor ?? string.Empty).Replace("\"", "\\\"");
        }

        /// <summary>
        /// Keeps the newest quantidadeManter files named {database}_*.backup and deletes the rest.
        /// With five backups and a limit of three, the two oldest go. A failed delete is logged and
        /// the loop moves on to the next file.
        /// </summary>
        private static void ManterUltimosBackups(
            string pastaDestino,
            string database,
            int quantidadeManter)
        {
            try
            {
                if (!Directory.Exists(pastaDestino))
                {
                    return;
                }

                var arquivos = new DirectoryInfo(pastaDestino)
                    .GetFiles($"{database}_*.backup", SearchOption.TopDirectoryOnly)
                    .OrderByDescending(f => f.Name)
                    .ToList();

                if (arquivos.Count <= quantidadeManter)
                {
                    return;
                }

                foreach (FileInfo arquivo in arquivos.Skip(quantidadeManter))
                {
                    try
                    {
                        string nome = arquivo.Name;
                        arquivo.Delete();
                        RegistrarInformacao("Backup antigo removido: " + nome);
                    }
                    catch (Exception ex)
                    {
                        RegistrarErro("Erro ao remover backup antigo " + arquivo.FullName + ": " + ex.Message);
                    }
                }
            }
            catch (Exception ex)
            {
                RegistrarErro("Erro ao limpar backups antigos: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes an information entry under the COINTEGRADOR module, tagged with this machine's
        /// IP.
        /// </summary>
        private static void RegistrarInformacao(string mensagem)
        {
            MiveMex.Support.LogManager.Add(
                ModuloTipo.COINTEGRADOR,
                MiveMex.Util.GetIPMachine(),
                LogTipo.INFORMACAO,
                mensagem);
        }

        /// <summary>
        /// Same as RegistrarInformacao but with the error log type.
        /// </summary>
        private static void RegistrarErro(string mensagem)
        {
            MiveMex.Support.LogManager.Add(
                ModuloTipo.COINTEGRADOR,
                MiveMex.Util.GetIPMachine(),
                LogTipo.ERRO,
                mensagem);
        }

        /// <summary>
        /// Being async void, callers cannot await completion. Any exception such as a missing
        /// folder is logged instead of escaping.
        /// </summary>
        public static async void ApagarArquivosAntigos()
        {
            try
            {
            // Photos are kept 30 days; the cutoff is reset to one day further down before the
            // recordings pass.
            DateTime cutoff = DateTime.Now.AddDays(-30);
            // One batch list serves both passes, so photos left over from the first pass are
            // deleted together with recordings in a later batch.
            var batch = new List<string>(100);

            //localFiles whose last write date is older than 30 days
            var localFiles = Directory.EnumerateFiles(GlobalVariables.FOTO_PATH, "*", SearchOption.AllDirectories)
                                    .Where(f => !f.StartsWith(GlobalVariables.FOTO_PATH_CONDOMINIO, StringComparison.OrdinalIgnoreCase));
            // Tarefa de detecção e exclusão
            foreach (var file in localFiles)
            {
                if (File.GetLastWriteTime(file) < cutoff)
                {
                    batch.Add(file);
                }
                // The size is checked after every file, so a batch is flushed as soon as it
                // reaches 100 paths.
                if (batch.Count >= 100)
                {
                    //Exclusão assíncrona
                    await DeleteBatchAsync(batch);
                    // Cleared only after the awaited batch finishes, since DeleteBatchAsync
                    // iterates this same list.
                    batch.Clear();
                }
            }

            // Processar gravações
            cutoff = DateTime.Now.AddDays(-1);
            localFiles = Directory.EnumerateFiles(GlobalVariables.PATH_RECORDS, "*", SearchOption.AllDirectories)
                                    .Where(f => !f.StartsWith(GlobalVariables.FOTO_PATH_CONDOMINIO, StringComparison.OrdinalIgnoreCase));
            // Tarefa de detecção e exclusão
            foreach (var file in localFiles)
            {
                if (File.GetLastWriteTime(file) < cutoff)
                {
                    batch.Add(file);
                }
                if (batch.Count >= 100)
                {
                    //Exclusão assíncrona
                    await DeleteBatchAsync(batch);
                    batch.Clear();
                }
            }

            //Remover restantes
            if (batch.Any())
            {
                await DeleteBatchAsync(batch);
            }
            }
            catch (Exception ex)
            {
                MiveMex.Support.LogManager.Add(ModuloTipo.COINTEGRADOR_ADM, Integrador.Utility.Util.GetIPMachine(), LogTipo.ERRO, "Deleção de fotos - Erro: " + ex.Message + "------" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs the deletions on a thread pool thread with at most four files deleted at once. Each
        /// failing file is logged by exception kind, and the rest of the batch continues.
        /// </summary>
        private static async Task DeleteBatchAsync(List<string> files)
        {
            await Task.Run(() =>
            {
                Parallel.ForEach(files, new ParallelOptions { MaxDegreeOfParallelism = 4 }, @file =>
                {
                    try
                    {
                        File.Delete(@file);
                    }
                    catch (UnauthorizedAccessException uae)
                    {
                        MiveMex.Support.LogManager.Add(ModuloTipo.COINTEGRADOR_ADM, Integrador.Utility.Util.GetIPMachine(), LogTipo.ERRO, "Deleção de fotos - Sem permissão: " + uae.Message + "------" + uae.StackTrace);
                    }
                    catch (IOException ioe)
                    {
                        MiveMex.Support.LogManager.Add(ModuloTipo.COINTEGRADOR_ADM, Integrador.Utility.Util.GetIPMachine(), LogTipo.ERRO, "Deleção de fotos - Arquivo em uso: " + ioe.Message + "------" + ioe.StackTrace);
                    }
                    catch (Exception ex)
                    {
                        MiveMex.Support.LogManager.Add(ModuloTipo.COINTEGRADOR_ADM, Integrador.Utility.Util.GetIPMachine(), LogTipo.ERRO, "Deleção de fotos - Erro ao deletar: " + ex.Message + "------" + ex.StackTrace);
                    }
                });
            });
        }

        /// <summary>
        /// Raises a DISCO-CHEIO web notification when the drive holding the application has 10 GB
        /// or less free. Every exception is swallowed, so the check never disturbs its caller.
        /// </summary>
        public static void VerificarDiscoCheio()
        {
            try
            {
                string raizDisco = Path.GetPathRoot(AppDomain.CurrentDomain.BaseDirectory);
                if (string.IsNullOrWhiteSpace(raizDisco))
                    return;

                var unidadeDisco = new DriveInfo(raizDisco);

                if (!unidadeDisco.IsReady)
                    return;

                long espacoLivre = unidadeDisco.AvailableFreeSpace;
                long limiteMinimo = 10L * 1024 * 1024 * 1024; // 10 GB

                if (espacoLivre <= limiteMinimo)
                {
                    // Bytes are divided by 1048576 and then by 1024 to get whole gigabytes,
                    // truncated; 9.7 GB free reports as 9.
                    int size = (int)(unidadeDisco.TotalSize / 1048576 / 1024);
                    int avaliableSize = (int)(unidadeDisco.AvailableFreeSpace / 1048576 / 1024);
                    ExceptionController.NotificarWeb(new ArgumentException($"Tamanho: {size} GB - Disponivel: {avaliableSize} GB"), "DISCO-CHEIO");
                }
            }
            catch { }
        }

    }
}
