/*
 * ResponseConfiguracao groups one Configuracao, a list of ConfigCondominio and an IcaModulo.
 * Configuracao holds the condominio's id and names plus a long set of settings. Most settings are
 * nullable, so an absent value can be told apart from false or zero. The only non-nullable
 * value-type fields are condominio, tipoCartao, facilityCode, cadastradorPadraoLinear and ativo.
 */
using System.Collections.Generic;

namespace Integrador.Sincronismo.Models
{
    public class ResponseConfiguracao
    {
        public Configuracao configuracao { get; set; }

        public List<ConfigCondominio> configCondominio { get; set; }

        public IcaModulo modulo { get; set; }

    }

    public class Configuracao
    {
        public int condominio { get; set; }
        public string condominioNome { get; set; }
        public string condominioNomeCurto { get; set; }
        public int tipoCartao { get; set; }
        public int facilityCode { get; set; }

        public bool cadastradorPadraoLinear { get; set; }

        public int? timeoutPassagem { get; set; }
        public bool? controleAcesso { get; set; }
        public bool? autorizacaoAcesso { get; set; }
        public string uf { get; set; }
        public bool? controleVagas { get; set; }
        public int? intervaloSincronismo { get; set; }
        public int? quantidadeDispositivoEscrita { get; set; }
        public bool? vagasIgnorarMoto { get; set; }
        public bool? facialMorador { get; set; }
        public bool? facialVisitante { get; set; }
        /// <summary>
        /// The type is written as System.DateTime because this file imports only
        /// System.Collections.Generic.
        /// </summary>
        public System.DateTime? dtCadastro { get; set; }
        /// <summary>
        /// qrCodeCript is an int rather than a bool flag.
        /// </summary>
        public int? qrCodeCript { get; set; }
        public bool? avisoCorrespondencia { get; set; }
        /// <summary>
        /// camposObrigatoriosVisitante and visitante_tipo_documento are single strings, and any
        /// format inside them is not parsed here.
        /// </summary>
        public string camposObrigatoriosVisitante { get; set; }
        public bool? carregaUltimaVisita { get; set; }
        public int? controleVagaTipo { get; set; }
        public bool? edicaoDocumento { get; set; }
        public bool? interfonar { get; set; }

        public bool ativo { get; set; }
        public int? evento_inadiplente { get; set; }
        public bool? signalr { get; set; }
        public string visitante_tipo_documento { get; set; }
        public int? cond_pai { get; set; }
        public int? condominioTipo { get; set; }
        public bool? sincReserva { get; set; }
        public bool? preCadastraVisitante { get; set; }
        public int? controle_vagas_ativacao { get; set; }
        public int? controle_vagas_tipo_n { get; set; }
        public string logo { get; set; }
        public string condLogo { get; set; }
        /// <summary>
        /// fuso_horario is kept as a raw string and is not turned into a TimeZoneInfo here.
        /// </summary>
        public string fuso_horario { get; set; }
        public string APPCor { get; set; }
    }

}
