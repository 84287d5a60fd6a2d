using Newtonsoft.Json;
using System.IO;

namespace IntegradorAtualizador.Utility
{
    public static class Util
    {
        /// <summary>
        /// Escreve uma instancia de um objeto no formato json em um arquivo e caso o diretório não exista cria
        /// </summary>
        /// <typeparam name="T">Tipo de entidade M</typeparam>
        /// <param name="filePath">Caminho completo do arquivo json</param>
        /// <param name="objectToWrite">Instancia da entidade M onde n escrita sera feita o mapeamento dela para o arquivo json, parametrizidado o T pois ele pode ser uma list de M</param>
        /// <param name="append">Se o append não for true ira limpar o arquivo json e sobescrever ele.</param>
        public static void WriteToJsonFile<T>(string filePath, T objectToWrite, bool append = false) where T : new()
        {
            TextWriter writer = null;
            try
            {
                //Verificar se caminho do arquivo existe se n criar o caminho
                var path = new DirectoryInfo(filePath.Remove(filePath.LastIndexOf("\\")));
                if (!path.Exists)
                {
                    path.Create();
                }
                // Serialized before the file is opened, so a serialization error leaves the
                // existing file untouched.
                var contentsToWriteToFile = JsonConvert.SerializeObject(objectToWrite);
                // With append false the file is truncated, so it holds only the latest object.
                writer = new StreamWriter(filePath, append);
                writer.Write(contentsToWriteToFile);
            }
            finally
            {
                // Closing in finally flushes the text and frees the file even when Write throws.
                if (writer != null)
                    writer.Close();
            }
        }
    }
}
