namespace MiveMex.WSAcesso
{
    public partial class ComandoModulo
    {
        /// <summary>
        /// The device controllers take the command in the shape of the sync API; a web service
        /// command is handed to them as a copy with the same fields.
        /// </summary>
        public static implicit operator Integrador.Sincronismo.Models.ComandoModulo(ComandoModulo comando)
        {
            if (comando == null)
                return null;
            return new Integrador.Sincronismo.Models.ComandoModulo
            {
                ica_comando_modulo = comando.ica_comando_modulo,
                ica_modulo = comando.ica_modulo,
                ica_comando = comando.ica_comando,
                resultado = comando.resultado,
                dt_inicio = comando.dt_inicio,
                dt_fim = comando.dt_fim,
                status = comando.status,
                usuario = comando.usuario,
                parametro = comando.parametro
            };
        }
    }
}
