/*
 * Runs the update by copying the new Integrador build, and the Integrador Service build when that
 * flag is set, from the staging folders into the install folders. It first marks atualizacao.json
 * as in progress, then counts how many files will be copied so progress can be reported against
 * one shared total. Each copied file raises ProgressoAtualizado with a percentage, and the finally
 * block always clears the JSON flag and reports 100. The static counter of copied files is shared
 * by both copy passes, so the two passes together move the percentage toward 100.
 */
using IntegradorAtualizador.Utility;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace IntegradorAtualizador.Controller
{
    public static class UpdateController
    {
        /// <summary>
        /// Running count of copied files across every CopyAllAsync call; it is never reset, so it
        /// keeps growing if IniciarAtualizacaoAsync runs more than once.
        /// </summary>
        private static int arquivosCopiados = 0;

        /// <summary>
        /// Raised with a whole percentage after each file is visited, and with 100 when the run
        /// ends.
        /// </summary>
        public static event Action<int> ProgressoAtualizado;

        public async static Task IniciarAtualizacaoAsync()
        {
            try
            {
                // Set before any file is touched so the flag is on while installed files are being
                // replaced.
                AtualizarJson(true);

                int totalArquivosIntegrador = 0;
                int totalArquivosIntegradorService = 0;

                // Calcula o total de arquivos que serão copiados apenas mais recentes
                totalArquivosIntegrador = CalcularArquivosQueVaoSerCopiados(new DirectoryInfo(GlobalVariables.PATH_NOVA_VERSAO_INTEGRADOR), new DirectoryInfo(GlobalVariables.PATH_INSTALACAO_INTEGRADOR));
                if (GlobalVariables.ATUALIZAR_SERVICE)
                {
                    totalArquivosIntegradorService = CalcularArquivosQueVaoSerCopiados(new DirectoryInfo(GlobalVariables.PATH_NOVA_VERSAO_INTEGRADOR_SERVICE), new DirectoryInfo(GlobalVariables.PATH_INSTALACAO_INTEGRADOR_SERVICE));
                }

                var totalArquivos = totalArquivosIntegrador + totalArquivosIntegradorService;
                // When the count is zero no copy runs, and the finally block reports 100 straight
                // away.
                if (totalArquivos > 0)
                {
                    if (totalArquivosIntegrador > 0)
                    {
                        // Both passes receive the combined total, so progress keeps rising through
                        // the service copy instead of restarting at zero.
                        await CopyAllAsync(new DirectoryInfo(GlobalVariables.PATH_NOVA_VERSAO_INTEGRADOR), new DirectoryInfo(GlobalVariables.PATH_INSTALACAO_INTEGRADOR), GlobalVariables.COPIAR_APENAS_ARQUIVOS_MAIS_RECENTES, totalArquivos);
                    }
                    if (GlobalVariables.ATUALIZAR_SERVICE && totalArquivosIntegradorService > 0)
                    {
                        await CopyAllAsync(new DirectoryInfo(GlobalVariables.PATH_NOVA_VERSAO_INTEGRADOR_SERVICE), new DirectoryInfo(GlobalVariables.PATH_INSTALACAO_INTEGRADOR_SERVICE), GlobalVariables.COPIAR_APENAS_ARQUIVOS_MAIS_RECENTES, totalArquivos);
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure stops the remaining copies and is shown to the user; the finally
                // block still runs.
                MessageBox.Show(e.Message + "\n------------\n" + e.StackTrace);
            }
            finally
            {
                AtualizarJson(false);
                // MainWindow ends the process when it receives 100, so this report is effectively
                // the exit signal.
                ProgressoAtualizado?.Invoke(100);
            }
        }

        // Método que calcula o número total de arquivos que serão copiados apenas mais recentes
        private static int CalcularArquivosQueVaoSerCopiados(DirectoryInfo source, DirectoryInfo dest)
        {
            int totalArquivos = 0;
            // With no destination folder, or when every file is copied, the count is simply every
            // file in the source tree.
            if (!dest.Exists || !GlobalVariables.COPIAR_APENAS_ARQUIVOS_MAIS_RECENTES)
            {
                totalArquivos = source.GetFiles().Length;
                foreach (var subDir in source.GetDirectories())
                {
                    totalArquivos += ContarTotalDeArquivos(subDir);
                }

                return totalArquivos;
            }
            if (!dest.Exists)
            {
                dest.Create();
            }

            foreach (var file in source.GetFiles())
            {
                var destFile = System.IO.Path.Combine(dest.FullName, file.Name);

                if (GlobalVariables.COPIAR_APENAS_ARQUIVOS_MAIS_RECENTES)
                {
                    // A file counts if it is missing at the destination, has a newer write time,
                    // or has "Magick" in its name, so such files are always recopied; this test
                    // must stay the same as the one in CopyAllAsync or the percentage will not end
                    // at 100.
                    if (!File.Exists(destFile) || file.LastWriteTime > File.GetLastWriteTime(destFile) || file.Name.Contains("Magick"))
                    {
                        totalArquivos++;
                        continue;
                    }
                }

                if (!GlobalVariables.COPIAR_APENAS_ARQUIVOS_MAIS_RECENTES)
                {
                    totalArquivos++;
                }
            }

            foreach (var subDir in source.GetDirectories())
            {
                // Counting also creates any destination subfolder that does not yet exist.
                var destSubDir = dest.GetDirectories(subDir.Name).Length == 0 ? dest.CreateSubdirectory(subDir.Name) : new DirectoryInfo(System.IO.Path.Combine(dest.FullName, subDir.Name));
                totalArquivos += CalcularArquivosQueVaoSerCopiados(subDir, destSubDir);
            }

            return totalArquivos;
        }


        /// <summary>
        /// Recursively counts every file under the folder, in all of its subfolders.
        /// </summary>
        private static int ContarTotalDeArquivos(DirectoryInfo dir)
        {
            int totalArquivos = dir.GetFiles().Length;
            foreach (var subDir in dir.GetDirectories())
            {
                totalArquivos += ContarTotalDeArquivos(subDir);
            }

            return totalArquivos;
        }

        // Método que copia todos os arquivos e diretórios (considerando apenas arquivos mais recentes no source)
        // Copia todos os arquivos e diretórios de um diretório origem para um diretório destino
        private static async Task CopyAllAsync(DirectoryInfo source, DirectoryInfo dest, bool copiarArquivosRecentes, int totalArquivos)
        {
            if (!dest.Exists)
            {
                dest.Create();
            }

            foreach (var file in source.GetFiles())
            {
                var destFile = System.IO.Path.Combine(dest.FullName, file.Name);

                if (copiarArquivosRecentes)
                {
                    // Same test as in the count. Example: 40 counted files with 10 copied gives a
                    // progress of 25.
                    if (!File.Exists(destFile) || file.LastWriteTime > File.GetLastWriteTime(destFile) || file.Name.Contains("Magick"))
                    {
                        file.CopyTo(destFile, true);
                        arquivosCopiados++;
                    }
                }

                if (!copiarArquivosRecentes)
                {
                    file.CopyTo(destFile, true);
                    arquivosCopiados++;
                }

                // Atualiza o progresso com base no arquivo atual
                var progresso = (int)((double)arquivosCopiados / totalArquivos * 100);
                // Progress is reported for every source file, including skipped ones, but only
                // copied files move the value.
                ProgressoAtualizado?.Invoke(progresso);
                // This short pause after each file hands control back to the caller between
                // copies.
                await Task.Delay(10);
            }

            foreach (var subDir in source.GetDirectories())
            {
                // Reuses the destination subfolder if it exists, otherwise creates it, then
                // recurses with the same total.
                var destSubDir = dest.GetDirectories(subDir.Name).Length == 0 ? dest.CreateSubdirectory(subDir.Name) : new DirectoryInfo(System.IO.Path.Combine(dest.FullName, subDir.Name));
                await CopyAllAsync(subDir, destSubDir, copiarArquivosRecentes, totalArquivos);
            }
        }

        /// <summary>
        /// Overwrites atualizacao.json with only the in-progress flag; the directory is created if
        /// it is missing.
        /// </summary>
        public static void AtualizarJson(bool atualizacaoEmAndamentoValue)
        {
            var atualizacao = new Atualizacao { AtualizacaoEmAndamento = atualizacaoEmAndamentoValue };
            Util.WriteToJsonFile(GlobalVariables.ATUALIZACAO_JSON_PATH, atualizacao);
        }
    }

    public class Atualizacao
    {
        public bool? AtualizacaoEmAndamento { get; set; }
    }
}
