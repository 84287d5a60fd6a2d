/*
 * Plain data classes carried over named pipes. Mensagem pairs a message type string with an
 * untyped parameter. The other classes are payload shapes, such as local ids of a visitor,
 * authorization, device or output, a captured template as base64, or online access release data.
 * None has behavior, and only AcionarSaida sets defaults: it records an event unless told
 * otherwise and leaves the device id null.
 */
using MiveMex.Model.Modulo;
using MiveMex.Support;
using System;
using System.Collections.Generic;

namespace MiveMex.NamedPipeModels
{
    public class Mensagem
    {
        public string tipo { get; set; }
        /// <summary>
        /// Typed as object, so nothing in these classes ties a given tipo to a payload class.
        /// </summary>
        public object parametro { get; set; }   
    }

    public class MensagemDispositivoEscrita
    {
        public List<int> list_escrita { get; set; }

    }

    public class BiometriaCapturada
    {
        public long user_id { get; set; }
        public String templateImage64 { get; set; }
    }

    public class LiberacaoAcessoOnlineHikvision
    {
        public int ModuloId { get; set; }
        public int Serial { get; set; }
        public bool Liberado { get; set; }
        public DateTime DataSolicitacao { get; set; }
        public string Identificador { get; set; }
    }

    public class AberturaAcessoAutorizacao
    {
        public int? AutorizacaoIdLocal { get; set; }
        public int? VisitanteIdLocal { get; set; }
    }

    public class EventoPreCadastro
    {
        public int? VisitanteIdLocal { get; set; }
        public int? ReceptorSaidaId { get; set; }
    }

    public class TratarCorrespondecia
    {
        public int SaidaId { get; set; }
        public long UserID { get; set; }
    }

    public class EscreverDispositivo
    {
        public int DispositivoIdLocal { get; set; }
    }

    public class AcionarSaida
    {
        public int saida { get; set; }

        public bool salvar_evento { get; set; } = true;

        public int? dispositivo_id_local { get; set; } = null;
    }

    public class Foto64
    {
        public string Nome { get; set; }
        public string Base64 { get; set; }
    }

    public class RelatoriControleDeAcesso
    {
        public int? qtdExpirados { get; set; }
        public int? qtdDentroCond { get; set; }
    }

    public class VisitaFilaAtualizada
    {
        public int VisitanteIdLocal { get; set; }        
    }
}
