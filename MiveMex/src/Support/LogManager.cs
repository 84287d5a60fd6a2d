using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using System;
using System.Linq;

namespace MiveMex.Support
{
    /// <summary>
    /// Writes the Log table that the log screen reads: one row a line, with the module type,
    /// address and status of the module it concerns. A failure to log never reaches the caller.
    /// </summary>
    public static partial class LogManager
    {
        /// <summary>
        /// Rows older than this many days are removed by DeleteLogs.
        /// </summary>
        public const int DIAS_MANTER_LOG = 30;

        public static void Add(IModulo modulo, LogTipo logTipo, string descricao, DateTime? data = null)
        {
            Gravar((int?)modulo?.Tipo, modulo?.Ip, modulo?.Porta, modulo?.Status, logTipo, descricao, data);
        }

        public static void Add(ModuloTipo moduloTipo, string ip, LogTipo logTipo, string descricao, DateTime? data = null)
        {
            Gravar((int)moduloTipo, ip, null, null, logTipo, descricao, data);
        }

        /// <summary>
        /// A passage the module refused: logged as the given kind against that module.
        /// </summary>
        public static void AddErroPassagem(IModulo modulo, LogTipo logTipo, string descricao)
        {
            Add(modulo, logTipo, descricao, DateTime.Now);
        }

        /// <summary>
        /// Logs an exception under the text; loge adds the details of the exception (innermost
        /// message and stack), and param, when given, is appended as JSON.
        /// </summary>
        public static void AddLogExcecao(IModulo modulo, string descricao, Exception ex, DateTime? data = null, bool loge = true, object param = null)
        {
            string texto = descricao;
            if (ex != null)
                texto += " - " + (loge ? GetExceptionDetails(ex) : ex.Message);
            if (param != null)
            {
                try { texto += " - " + Newtonsoft.Json.JsonConvert.SerializeObject(param, new Newtonsoft.Json.JsonSerializerSettings { ReferenceLoopHandling = Newtonsoft.Json.ReferenceLoopHandling.Ignore, MaxDepth = 2 }); }
                catch (Exception) { }
            }
            Add(modulo, LogTipo.EXCECAO, texto, data);
        }

        /// <summary>
        /// The messages of the exception and of its inner exceptions, then the stack trace.
        /// </summary>
        public static string GetExceptionDetails(Exception ex)
        {
            if (ex == null)
                return "";
            string mensagem = ex.Message;
            for (Exception inner = ex.InnerException; inner != null; inner = inner.InnerException)
                mensagem += " ---> " + inner.Message;
            return mensagem + " ----- " + ex.StackTrace;
        }

        /// <summary>
        /// Removes the rows older than DIAS_MANTER_LOG days.
        /// </summary>
        public static void DeleteLogs()
        {
            try
            {
                DateTime limite = DateTime.Now.AddDays(-DIAS_MANTER_LOG);
                using (var db = new DB.IntegradorDbContext())
                {
                    db.Log.RemoveRange(db.Log.Where(x => x.data < limite));
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("LogManager.DeleteLogs: " + ex.Message);
            }
        }

        private static void Gravar(int? moduloTipoId, string ip, string porta, ModuloStatus? status, LogTipo logTipo, string descricao, DateTime? data)
        {
            try
            {
                using (var db = new DB.IntegradorDbContext())
                {
                    // modulo_tipo_id é chave de ModuloTipo, de onde a tela de logs tira o nome do tipo: um tipo que a
                    // tabela não tem (o do próprio Integrador, 999, e os a partir de 1001) fica sem tipo
                    if (moduloTipoId != null && !db.ModuloTipo.Any(x => x.modulo_tipo == moduloTipoId))
                        moduloTipoId = null;
                    db.Log.Add(new DB.Model.Log
                    {
                        modulo_tipo_id = moduloTipoId,
                        ip = ip,
                        porta = porta,
                        status = status,
                        log_tipo = (int)logTipo,
                        descricao = descricao,
                        data = data ?? DateTime.Now
                    });
                    db.SaveChanges();
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine($"LogManager: {logTipo} {descricao} ({ex.Message})");
            }
        }
    }
}
