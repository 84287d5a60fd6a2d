namespace MiveMex
{
    public static partial class Util
    {
        /// <summary>
        /// Reloads the events shown by the home window, on its thread.
        /// </summary>
        public static void AtualizarEventos(FormHome formHome)
        {
            if (formHome != null)
                InvokeIfRequired(formHome, () => formHome.AtualizarEventos());
        }

        /// <summary>
        /// Opens, on the home window's thread, the registration of the access authorization
        /// (with its device and visitor) that a station sent.
        /// </summary>
        public static void AcessoAutorizacao(FormHome formHome, int? autorizacao_id_local, int? dispositivo_id_local, int? visitante_id_local)
        {
            if (formHome != null)
                InvokeIfRequired(formHome, () => formHome.AcessoAutorizacao(autorizacao_id_local, dispositivo_id_local, visitante_id_local));
        }
    }
}
