/*
 * Fetches, refreshes, stores and caches a person's picture, for a resident (morador), a visitor
 * (visitante) or an access authorization. GetImageDb returns the stored Galeria rows while they
 * are at least as new as their owner. When they are not, it downloads new bytes through
 * GetImageByte and saves them in a separate context. GetImagePath and AddOrUpdate turn the stored
 * bytes into a file in FOTO_PATH_CACHE named after Galeria.nome, using WriteAndGetPathImage. That
 * method serializes writers per path through the static _fileLocks map and skips writing when the
 * file already holds the same bytes.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using MiveMex.DB.Model;

namespace MiveMex.DB.Repository
{
    public class GaleriaRepository : BaseRepository<GaleriaRepository>
    {
        /// <summary>
        /// Compared with the condominio id of the first Condominio row; a match lets GetImageDb
        /// download images even when the web server check fails.
        /// </summary>
        private const int COND_EVVEVO = 243;

        #region constructors
        public GaleriaRepository(System.Data.Entity.DbContext dbContext) : base(dbContext) { }
        #endregion
        #region database queries
        /// <summary>
        /// Only the first non-null id is used, in the order morador, visitante, autorizacao; with
        /// all three null it returns null. The returned query is bound to the caller's dbContext,
        /// so it runs only while that context is alive.
        /// </summary>
        public static IQueryable<MiveMex.DB.Model.Galeria> GetImageDb(int? moradorIdLocal, int? visitanteIdLocal, int? autorizacaoIdLocal, IntegradorDbContext dbContext, bool facial = false)
        {
            IQueryable<Galeria> galeria = null;

            // A row counts as current only if its dt_update is not older than its owner's
            // dt_update. For a resident, the owner's date comes from the linked pessoa, or from
            // the veiculo when there is no pessoa.
            if (moradorIdLocal != null) galeria = dbContext.Galeria.Where(x => x.morador_id_local == moradorIdLocal && x.dt_update >= (x.morador.pessoa_id_local != null ? x.morador.pessoa.dt_update : x.morador.veiculo.dt_update));
            else if (visitanteIdLocal != null) galeria = dbContext.Galeria.Where(x => x.visitante_id_local == visitanteIdLocal && x.dt_update >= x.visitante.dt_update);
            else if (autorizacaoIdLocal != null) galeria = dbContext.Galeria.Where(x => x.autorizacao_acesso_id_local == autorizacaoIdLocal && x.dt_update >= x.autorizacao_acesso.dt_update);
            else return null;

            // Current rows are returned as they are, unless facial was requested and none of them
            // holds imagem_facial or imagem_quadrada; in that case the image is fetched again.
            if (galeria.Any())
            {
                if (!facial || galeria.Any(x => x.imagem_facial != null || x.imagem_quadrada != null))
                    return galeria;
            }

            //Se chegou aqui é porque precisa obter a imagem novamente pois provavelmente foi atualizada na VDS
            if (moradorIdLocal != null) galeria = dbContext.Galeria.Where(x => x.morador_id_local == moradorIdLocal);
            else if (visitanteIdLocal != null) galeria = dbContext.Galeria.Where(x => x.visitante_id_local == visitanteIdLocal);
            else if (autorizacaoIdLocal != null) galeria = dbContext.Galeria.Where(x => x.autorizacao_acesso_id_local == autorizacaoIdLocal);

            //Performance de obtenção de imagens estava muito ruim, e com essa mudança vai somente obter as imagens necessárias
            //1 é obrigatório
            //2 um pode não existir
            //3 e se não existir e for facial, pega as imagens de resolução maior (4 em diante)
            if (Integrador.Utility.InternetConnectivity.CheckWebServerOnline() || dbContext.Condominio.Select(x => x.condominio).FirstOrDefault() == COND_EVVEVO)
            {
                // pega caminho da imagem da VDS de acordo com o módulo que está chamando
                var path = "";
                // The photo path comes from the owner record, the same way as in the freshness
                // check: pessoa.foto for a resident with a pessoa, otherwise veiculo.foto.
                if (moradorIdLocal != null) path = dbContext.Morador.Where(x => x.id_local == moradorIdLocal).Select(x => x.pessoa_id_local != null ? x.pessoa.foto : x.veiculo.foto).FirstOrDefault();
                else if (visitanteIdLocal != null) path = dbContext.Visitante.Where(x => x.id_local == visitanteIdLocal).Select(x => x.foto).FirstOrDefault();
                else if (autorizacaoIdLocal != null) path = dbContext.AutorizacaoAcesso.Where(x => x.id_local == autorizacaoIdLocal).Select(x => x.foto).FirstOrDefault();

                // Writes go through a context of their own, and the result is read back through
                // the caller's dbContext in the return below.
                using (IntegradorDbContext newDbContext = new IntegradorDbContext())
                {
                    // Each HTTP request gets 4000 ms when facial is set and 1000 ms otherwise.
                    int timeout = facial ? 4000 : 1000;
                    // Replace changes every "p-" in the path, so "fotos/p-12.jpg" is fetched as
                    // "fotos/g-12.jpg" here and as "fotos/gg-12.jpg" by the next task. A null path
                    // gives a null argument, and GetImageByte returns null for it.
                    var novaImgTask = Task.Factory.StartNew(() => GetImageByte(path?.Replace("p-", "g-"), timeout));
                    var imgQuadradaTask = Task.Factory.StartNew(() => GetImageByte(path?.Replace("p-", "gg-"), timeout));
                    var imgFacialTask = Task.Factory.StartNew(() =>
                    {
                        // The facial download runs only when the unchanged path contains "f-".
                        return path != null && path.Contains("f-") ? GetImageByte(path, timeout) : null;
                    });

                    // WaitAll stops waiting after 5000 or 2000 ms, but reading Result below still
                    // blocks until each task ends. Each task is bounded by its own HTTP timeout.
                    Task.WaitAll(new Task[] { novaImgTask, imgQuadradaTask, imgFacialTask }, facial ? 5000 : 2000);

                    var novaImagem = novaImgTask.Result;
                    var imagemFacial = imgFacialTask.Result;

                    // The "gg-" download is kept only when no facial image came back.
                    var imagemQuadrada = imagemFacial == null ? imgQuadradaTask.Result : null;

                    // Nothing is saved unless the main "g-" image was obtained, even if the other
                    // downloads succeeded.
                    if (novaImagem != null)
                    {
                        Galeria galeriaEdt = null;
                        // An existing row for the owner is updated in place; otherwise a new row
                        // is created.
                        if (moradorIdLocal != null) galeriaEdt = newDbContext.Galeria.FirstOrDefault(x => x.morador_id_local == moradorIdLocal);
                        else if (visitanteIdLocal != null) galeriaEdt = newDbContext.Galeria.FirstOrDefault(x => x.visitante_id_local == visitanteIdLocal);
                        else if (autorizacaoIdLocal != null) galeriaEdt = newDbContext.Galeria.FirstOrDefault(x => x.autorizacao_acesso_id_local == autorizacaoIdLocal);
                        
                        if (galeriaEdt == null)
                            galeriaEdt = new Galeria();

                        // GetImagePath names cache files after nome, so a new Guid sends readers
                        // to a new file instead of an old cached one.
                        galeriaEdt.nome = Guid.NewGuid().ToString();
                        galeriaEdt.morador_id_local = moradorIdLocal;
                        galeriaEdt.visitante_id_local = visitanteIdLocal;
                        galeriaEdt.autorizacao_acesso_id_local = autorizacaoIdLocal;
                        galeriaEdt.imagem = novaImagem;
                        galeriaEdt.imagem_facial = imagemQuadrada;
                        galeriaEdt.imagem_original = null;
                        galeriaEdt.imagem_quadrada = imagemFacial;
                        galeriaEdt.dt_update = DateTime.Now;

                        // id_local 0 marks an entity that has not been stored yet, so only new
                        // rows are added. An existing row is tracked by newDbContext and saved as
                        // it is.
                        if (galeriaEdt.id_local == 0)
                            newDbContext.Galeria.Add(galeriaEdt);
                        
                        newDbContext.SaveChanges();

                        // Uses the id_local that the save left on the entity, so the caller gets
                        // exactly the updated row.
                        return dbContext.Galeria.Where(x => x.id_local == galeriaEdt.id_local);
                    }

                    // A blank path means the owner has no photo, so there is nothing worth
                    // logging.
                    if (!String.IsNullOrWhiteSpace(path)) Support.LogManager.Add(null, Enumeration.LogTipo.ERRO, "Não foi possível obter imagem: Caminho " + path);

                    // Falls back to the rows without the date condition, which may be stale, or to
                    // null when the owner has none.
                    if (galeria.Any()) return galeria;
                    return null;
                }
            }
            else
            {
                // With no connectivity and no condominio match, no download is tried; the stored
                // rows or null are returned.
                if (galeria.Any()) return galeria;
                return null;
            }
        }
        #endregion
        #region métodos de imagens
        /// <summary>
        /// Returns the cache file path for the owner's picture, or null when there is no row, no
        /// name or any exception (the exception is logged).
        /// </summary>
        public static string GetImagePath(int? moradorIdLocal, int? visitanteIdLocal, int? autorizacaoIdLocal, bool facial)
        {
            try
            {
                using (IntegradorDbContext dbContext = new IntegradorDbContext())
                {
                    // This may download and save a newer image before the name is read.
                    IQueryable<Galeria> galerias = GetImageDb(moradorIdLocal, visitanteIdLocal, autorizacaoIdLocal, dbContext, facial);

                    if (galerias == null) return null;

                    // A row with a null nome is treated the same as having no image.
                    var nome = galerias.Select(x => x.nome).FirstOrDefault();
                    if (nome == null)
                    {
                        Support.LogManager.Add(null, Enumeration.LogTipo.ERRO, "Não foi possível encontrar imagem");
                        return null;
                    }

                    Directory.CreateDirectory(GlobalVariables.FOTO_PATH_CACHE);

                    // For nome "abc" the files are "<cache>\abc.jpg" for the normal picture and
                    // "<cache>\abc_gg.jpg" for the facial one.
                    string local_path = GlobalVariables.FOTO_PATH_CACHE + "\\" + nome + ".jpg",
                            local_path_gg = GlobalVariables.FOTO_PATH_CACHE + "\\" + nome + "_gg.jpg";

                    if (facial)
                    {
                        // The facial file uses the first non-null of imagem_quadrada,
                        // imagem_facial and imagem.
                        var imagemQuadrada = galerias.Select(x => x.imagem_quadrada ?? x.imagem_facial ?? x.imagem).FirstOrDefault();
                        return WriteAndGetPathImage(local_path_gg, imagemQuadrada);
                    }

                    var imagem = galerias.Select(x => x.imagem).FirstOrDefault();
                    return WriteAndGetPathImage(local_path, imagem);
                }
            }
            catch (Exception ex)
            {
                // Every failure ends here and is logged with the three ids; the method then
                // returns null.
                Support.LogManager.Add(Enumeration.ModuloTipo.PC, Util.GetIPMachine(), Enumeration.LogTipo.EXCECAO, String.Format("Erro ao criar imagem, morIdLocal:{0}, visIdLocal: {1} ,autIdLocal: {2}. erro : ", moradorIdLocal, visitanteIdLocal, autorizacaoIdLocal) + ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
            }

            return null;
        }

        /// <summary>
        /// Returns raw bytes without touching the file cache. GetImageDb runs with facial false, so
        /// it downloads again only when no current row exists.
        /// </summary>
        public static byte[] GetImageBytes(int? moradorIdLocal, int? visitanteIdLocal, int? autorizacaoIdLocal, bool imagemOriginal = false)
        {
            using (IntegradorDbContext dbContext = new IntegradorDbContext())
            {
                IQueryable<Galeria> galerias = GetImageDb(moradorIdLocal, visitanteIdLocal, autorizacaoIdLocal, dbContext);

                // For the original image, the preference is imagem_quadrada, then imagem_original,
                // then imagem. A null query from GetImageDb yields null.
                if (imagemOriginal)
                    return galerias?.Select(x => x.imagem_quadrada ?? x.imagem_original ?? x.imagem).FirstOrDefault();

                return galerias?.Select(x => x.imagem).FirstOrDefault();
            }
        }
        /// <summary>
        /// Função para atualizar imagens
        /// </summary>
        /// <param name="moradorIdLocal"></param>
        /// <param name="visitanteIdLocal"></param>
        /// <param name="autorizacaoIdLocal"></param>
        /// <param name="imagem"></param>
        /// <param name="imagemOriginal"></param>
        /// <param name="imagemFacial"></param>
        public static void AddOrUpdate(int? moradorIdLocal, int? visitanteIdLocal, int? autorizacaoIdLocal, byte[] imagem, byte[] imagemOriginal = null, byte[] imagemFacial = null)
        {
            using (IntegradorDbContext dbContext = new IntegradorDbContext())
            {
                // The row must match all three ids as given, so each owner combination maps to at
                // most the first matching row.
                var galeria = dbContext.Galeria.FirstOrDefault(x => x.morador_id_local == moradorIdLocal && x.visitante_id_local == visitanteIdLocal && x.autorizacao_acesso_id_local == autorizacaoIdLocal);
                if (galeria != null)
                {
                    // se já estiver pronta, só atualiza
                    galeria.nome = Guid.NewGuid().ToString(); // novo nome para atualizar cache nos clientes
                    galeria.imagem = imagem;
                    galeria.imagem_original = imagemOriginal;
                    galeria.imagem_facial = imagemFacial;
                    // imagem_quadrada always receives the same bytes as imagem, whatever
                    // imagemFacial holds.
                    galeria.imagem_quadrada = imagem;
                    galeria.dt_update = DateTime.Now;
                }
                else
                {
                    galeria = new Galeria();
                    galeria.nome = Guid.NewGuid().ToString();
                    galeria.morador_id_local = moradorIdLocal;
                    galeria.visitante_id_local = visitanteIdLocal;
                    galeria.autorizacao_acesso_id_local = autorizacaoIdLocal;
                    galeria.imagem = imagem;
                    galeria.imagem_original = imagemOriginal;
                    galeria.imagem_facial = imagemFacial;
                    galeria.imagem_quadrada = imagem;
                    galeria.dt_update = DateTime.Now;

                    dbContext.Galeria.Add(galeria);
                }
                // The row is saved before the cache file is written, so a failed write never
                // undoes the stored image.
                dbContext.SaveChanges();

                // gera imagem usada no cache
                try
                {
                    // Pre-creates the file that GetImagePath would build for a non-facial request,
                    // under the same new name.
                    WriteAndGetPathImage(GlobalVariables.FOTO_PATH_CACHE + "\\" + galeria.nome + ".jpg", imagem);
                }
                catch (Exception ex)
                {
                    Support.LogManager.Add(null, Enumeration.LogTipo.EXCECAO, "Erro ao gerar imagem (add/upd):" + ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                }
            }
        }
        /// <summary>
        /// Função que obtem imagem de um caminho e retorna um byte array
        /// </summary>
        /// <param name="imagePath"></param>
        /// <returns></returns>
        private static byte[] GetImageByte(string imagePath, int timeout)
        {
            try
            {
                if (String.IsNullOrEmpty(imagePath)) return null;

                Stream stream = null;
                if (File.Exists(imagePath))
                {
                    stream = new FileStream(imagePath, FileMode.Open, FileAccess.Read);
                }
                else
                {
                    // A path with ":" that is not an existing file is treated as an invalid local
                    // path and rejected, not sent over HTTP.
                    if (imagePath.Contains(":"))
                    {
                        Support.LogManager.Add(null, Enumeration.LogTipo.ERRO, "Caminho de imagem inválido: " + imagePath, DateTime.Now);
                        return null;
                    }
                    // Text longer than 1000 characters with a length divisible by 4 is taken as
                    // Base64; for example, 1004 characters is decoded and 1003 characters goes to
                    // HTTP.
                    if (imagePath.Length > 1000 && imagePath.Length % 4 == 0)
                    {
                        return Convert.FromBase64String(imagePath);
                    }
                    else
                    {
                        // The version query string uses the current time to the second, so
                        // repeated requests get different URLs and avoid cached responses.
                        System.Net.HttpWebRequest request = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(GlobalVariables.URL_VDS + imagePath + "?version=" + DateTime.Now.ToString("yyyyMMddHHmmss"));
                        request.AllowWriteStreamBuffering = true;
                        // HttpWebRequest.Timeout is in milliseconds and covers getting the
                        // response.
                        request.Timeout = timeout;

                        using (Stream str = request.GetResponse().GetResponseStream())
                        {
                            using (MemoryStream ms = new MemoryStream())
                            {
                                str.CopyTo(ms);
                                // The response is copied into a MemoryStream because the buffer
                                // below needs stream.Length, which a network stream may not
                                // report.
                                stream = new MemoryStream(ms.ToArray());
                            }
                        }
                    }
                }

                // The whole stream is read into one array of its length. Closing the stream here
                // releases the local file handle.
                byte[] buffer = new byte[stream.Length];
                stream.Read(buffer, 0, buffer.Length);
                stream.Close();

                return buffer;
            }
            catch (Exception ex)
            {
                Support.LogManager.Add(null, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
            }
            return null;
        }

        /// <summary>
        /// Holds one lock object per exact path string, shared by all callers in the process.
        /// Entries are never removed, and paths that differ only in text form get separate locks.
        /// </summary>
        private static ConcurrentDictionary<String, object> _fileLocks = new ConcurrentDictionary<string, object>();

        /// <summary>
        /// Método que cria a pasta de imagem, escreve e retorna caminho da imagem
        /// </summary>
        /// <param name="path"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string WriteAndGetPathImage(string path, byte[] data)
        {
            // Empty or whitespace paths are rejected before a lock is taken for them.
            if (String.IsNullOrWhiteSpace(path))
                throw new ArgumentException($"O caminho \"{path}\" não pode ser vazio ou nulo");

            // Only writers of the same path string wait for each other; writes to different files
            // run in parallel.
            lock (GetWritePermission(path))
            {
                // Identical content is left alone, so the file's timestamp does not change and the
                // write is skipped.
                if (File.Exists(path) && ArquivoEIgual(path, data))
                    return path;

                // The temporary file always goes in the cache folder, whatever folder path points
                // to.
                var caminhoPasta = $@"{GlobalVariables.FOTO_PATH_CACHE}\";
                Directory.CreateDirectory(caminhoPasta);

                // 🔥 Arquivo temporário SEMPRE
                var tempPath = Path.Combine(caminhoPasta, Guid.NewGuid().ToString("N") + ".tmp");

                // escreve bytes
                using (var fs = new FileStream(tempPath, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None))
                {
                    // The bytes are written completely to the Guid-named temp file first, so a
                    // failed write leaves the target untouched.
                    fs.Write(data, 0, data.Length);
                    fs.Flush();
                }

                try
                {
                    // Se destino existir → copia para ele
                    if (File.Exists(path))
                    {
                        // File.Move fails when the destination exists, so an existing target is
                        // overwritten by copying instead. Flush(true) pushes the data to disk
                        // before the temp file is deleted.
                        using (var origem = File.Open(tempPath, FileMode.Open, FileAccess.Read, FileShare.Read))
                        using (var destino = File.Open(path, FileMode.Create, FileAccess.Write, FileShare.None))
                        {
                            origem.CopyTo(destino);
                            destino.Flush(true);
                        }

                        File.Delete(tempPath);
                    }
                    else
                    {
                        // destino não existe → Move() é seguro e não bloqueia leitura
                        File.Move(tempPath, path);
                    }

                    return path;
                }
                catch (IOException ex)
                {
                    Support.LogManager.Add(Enumeration.ModuloTipo.PC, Util.GetIPMachine(), Enumeration.LogTipo.ERRO, "IOexception ocorreu: " + ex.Message + " --- " + ex.StackTrace);

                    // After an I/O error, an existing file, possibly with its old content, is
                    // still returned as usable; only when there is no file at all does the error
                    // propagate.
                    if (File.Exists(path))
                        return path;

                    throw ex;
                }
                catch (Exception ex)
                {
                    // Same rule for other exceptions: return the existing file, or rethrow when
                    // there is none.
                    if (File.Exists(path))
                        return path;

                    throw ex;
                }
                finally
                {
                    // Removes the temp file on every path out, including when the copy failed.
                    if (File.Exists(tempPath))
                        File.Delete(tempPath);
                }
            }
        }

        private static object GetWritePermission(string img_path)
        {
            // GetOrAdd hands every caller the same stored object for a given path, even when two
            // threads add it at once.
            return _fileLocks.GetOrAdd(img_path, _ => new object());
        }

        /// <summary>
        /// Compares the file with the byte array. A length mismatch returns false without reading
        /// the file; otherwise both MD5 digests are compared.
        /// </summary>
        private static bool ArquivoEIgual(string caminho, byte[] dados)
        {
            var arquivo = new FileInfo(caminho);
            if (!arquivo.Exists) return false;

            // 1) compara tamanho – rápido
            if (arquivo.Length != dados.Length)
                return false;

            // 2) compara hash do conteúdo
            using (var md5 = MD5.Create())
            {
                using (var stream = new FileStream(caminho, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var hashArquivo = md5.ComputeHash(stream);
                    // The array is wrapped in a stream so the same MD5 instance hashes both inputs
                    // the same way.
                    var hashDados = md5.ComputeHash(new MemoryStream(dados));

                    // StructuralEqualityComparer compares the two digest arrays element by
                    // element, not by reference.
                    return StructuralComparisons.StructuralEqualityComparer.Equals(hashArquivo, hashDados);
                }
            }
        }


        #endregion
    }
}
