/*
 * ResponseAutorizacaoAcesso wraps a numeroRegistro and a list of AutorizacaoAcesso. Each
 * AutorizacaoAcesso belongs to a cond and may point to a unidade, area, morador, visitante or
 * reserva. It also carries a nome and document, a validity window, vehicle fields, a photo string,
 * a status and an id_integrador.
 */
using System;
using System.Collections.Generic;

namespace Integrador.Sincronismo.Models
{
    public class ResponseAutorizacaoAcesso
    {
        public int numeroRegistro { get; set; }
        public List<AutorizacaoAcesso> listaAutorizacaoAcesso { get; set; }

        /// <summary>
        /// Keeps the list reference exactly as given, and a null list stays null.
        /// </summary>
        public ResponseAutorizacaoAcesso(int numeroRegistro, List<AutorizacaoAcesso> listaAutorizacaoAcesso)
        {
            this.numeroRegistro = numeroRegistro;
            this.listaAutorizacaoAcesso = listaAutorizacaoAcesso;
        }

        public ResponseAutorizacaoAcesso()
        {
        }
    }

    public class AutorizacaoAcesso
    {

        public int cond { get; set; }

        public int autorizacao { get; set; }

        public int? unidade { get; set; }

        public int? area { get; set; }

        public int? morador { get; set; }

        public int? visitante { get; set; }

        public int? reserva { get; set; }

        public string nome { get; set; }

        public string documento_tipo { get; set; }

        public string documento { get; set; }

        /// <summary>
        /// dt_inicio and dt_fim are nullable, so either may be absent, while dthora is always a
        /// value.
        /// </summary>
        public DateTime? dt_inicio { get; set; }

        public DateTime? dt_fim { get; set; }

        public DateTime dthora { get; set; }

        public int? pessoa { get; set; }

        public string obs { get; set; }

        public string Foto { get; set; }

        public string VeiMarcaModelo { get; set; }

        public string VeiCor { get; set; }

        public string VeiPlaca { get; set; }

        public int? visitante_tipo { get; set; }

        public bool? interfonar { get; set; }

        public int? status { get; set; }

        /// <summary>
        /// This has the same name as the id_integrador field in AutorizacoesIds, which pairs that
        /// id with an id_web.
        /// </summary>
        public int? id_integrador { get; set; }

        /// <summary>
        /// The initializer starts ativo at true, so an object created without setting it is active;
        /// the only other flag, interfonar, starts null.
        /// </summary>
        public bool ativo { get; set; } = true;
    }
}
