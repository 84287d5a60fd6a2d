/*
 * Holds the process-wide settings: the copy flags set from the command line, and the staging,
 * install, and status-file paths. The path fields are static initializers that run in textual
 * order, so any field must come after the ones it is built from.
 */
using System;
using System.Windows;

namespace IntegradorAtualizador.Utility
{
    public static class GlobalVariables
    {
        public static MainWindow mainWindow { get; set; }

        #region Paths Data
        public static string DATA_PATH = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Integrador Linear";

        /// <summary>
        /// Both flags default to false and are overwritten only by the command-line options parsed
        /// in MainWindow.
        /// </summary>
        public static bool COPIAR_APENAS_ARQUIVOS_MAIS_RECENTES = false;
        public static bool ATUALIZAR_SERVICE = false;
        public static string PASTA_NOVA_VERSAO = "IntegradorNovaVersao";

        /// <summary>
        /// Staging folder under the ProgramData environment variable; it depends on
        /// PASTA_NOVA_VERSAO being initialized above it.
        /// </summary>
        public static string PATH_NOVA_VERSAO = System.IO.Path.Combine(System.Environment.GetEnvironmentVariable("ProgramData"), PASTA_NOVA_VERSAO); // Pasta Temporária com os arquivos server
        public static string PATH_NOVA_VERSAO_INTEGRADOR = System.IO.Path.Combine(PATH_NOVA_VERSAO, "Integrador");
        public static string PATH_NOVA_VERSAO_INTEGRADOR_SERVICE = System.IO.Path.Combine(PATH_NOVA_VERSAO, "Integrador Service");

        /// <summary>
        /// Install paths end with a backslash and are built by concatenating onto the
        /// ProgramFiles(x86) environment variable.
        /// </summary>
        public static string PATH_INSTALACAO_INTEGRADOR = System.Environment.GetEnvironmentVariable("ProgramFiles(x86)") + "\\Integrador\\";
        public static string PATH_INSTALACAO_INTEGRADOR_SERVICE = System.Environment.GetEnvironmentVariable("ProgramFiles(x86)") + "\\Integrador Service\\";

        /// <summary>
        /// Status file that holds the in-progress flag written by UpdateController.
        /// </summary>
        public static string ATUALIZACAO_JSON_PATH = DATA_PATH + "\\Config\\atualizacao.json";

        #endregion

    }
}
