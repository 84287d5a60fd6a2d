/*
 * ResponseVisitanteDestino carries a numeroRegistro, an optional proximoId and a list of
 * VisitanteDestino. Each VisitanteDestino links a visitante to destino fields for tipo, morador,
 * unidade, condominio, area and nome. It also holds a dt_inicio to dt_fim window, finalization
 * fields and liberacao fields. SignalRChaveVirtual, its Post envelope and its sucesso response
 * form a separate set.
 */
using System;
using System.Collections.Generic;

namespace Integrador.Sincronismo.Models
{
    public class ResponseVisitanteDestino
    {
        public int numeroRegistro { get; set; }
        /// <summary>
        /// Neither constructor sets proximoId, so it stays null unless assigned afterwards.
        /// </summary>
        public int? proximoId { get; set; }
        public List<VisitanteDestino> listaVisitanteDestino { get; set; }

        /// <summary>
        /// Stores the count and the list reference as given without comparing them.
        /// </summary>
        public ResponseVisitanteDestino(int numeroRegistro, List<VisitanteDestino> listaVisitanteDestino)
        {
            this.numeroRegistro = numeroRegistro;
            this.listaVisitanteDestino = listaVisitanteDestino;
        }

        public ResponseVisitanteDestino()
        {
        }
    }

    public class VisitanteDestino
    {
        public int visitante_destino { get; set; }
        public int visitante { get; set; }
        public int tipo { get; set; }
        public int? destino_tipo { get; set; }
        public int? destino_morador { get; set; }
        public int? destino_unidade { get; set; }
        public int? destino_condominio { get; set; }
        public int? destino_area { get; set; }
        public string destino_nome { get; set; }
        public string autorizado_por { get; set; }
        public bool? interfonar { get; set; }
        public DateTime? dt_inicio { get; set; }
        public DateTime? dt_fim { get; set; }
        public bool? finalizada { get; set; }
        public int? usuario { get; set; }
        public int? usuario_finalizacao { get; set; }
        public int? reserva { get; set; }
        public int? condominio_origem { get; set; }
        public int? liberacao_status { get; set; }
        public DateTime? liberacao_data { get; set; }
        public int? liberacao_pessoa { get; set; }
    }


    public class SignalRChaveVirtual
    {
        public int SaidaId { get; set; }
        public int CondId { get; set; }
        public int PessoaId { get; set; }
        public int ChaveVirtualLogId { get; set; }
        public int Status { get; set; }

        /// <summary>
        /// Sets only SaidaId, PessoaId and ChaveVirtualLogId, so CondId and Status stay 0 until
        /// assigned after construction.
        /// </summary>
        public SignalRChaveVirtual(int saidaId, int pessoaId, int chaveVirtualLogId)
        {
            SaidaId = saidaId;
            PessoaId = pessoaId;
            ChaveVirtualLogId = chaveVirtualLogId;
        }

        /// <summary>
        /// Parameterless constructor leaves all five ids at 0.
        /// </summary>
        public SignalRChaveVirtual() { }
    }

    public class ResponseSignalRChaveVirtual
    {
        public bool sucesso { get; set; }
    }

    /// <summary>
    /// Wraps one SignalRChaveVirtual under chave_virtual together with a Request.
    /// </summary>
    public class SignalRChaveVirtualPost
    {
        public Request request { get; set; }
        public SignalRChaveVirtual chave_virtual { get; set; }
    }
}
