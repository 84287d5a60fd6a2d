/*
 * Holds one module's full configuration keyed by ica_modulo and cond: network address and port,
 * relay numbers, login fields, server settings, status and firmware strings, and limits. Some
 * values that look numeric or temporal are strings, namely ultima_interacao, ultimo_evento and
 * quantidade_dispositivo. dt_hora is a non-nullable DateTime and dt_update is nullable. No
 * JsonProperty attributes are applied, so with Newtonsoft.Json defaults each property name is its
 * JSON key.
 */
using Newtonsoft.Json;
using System;

namespace Integrador.Sincronismo.Models
{
    public class Modulo
    {
        public int ica_modulo { get; set; }
        public int cond { get; set; }
        public string nome { get; set; }
        public string ip { get; set; }
        /// <summary>
        /// A non-nullable int, so an unset port reads 0, while server_port below is int? and can be
        /// null.
        /// </summary>
        public int porta { get; set; }
        public int? modulo_tipo { get; set; }
        public bool? atz_receptor { get; set; }
        public bool? online { get; set; }
        public bool? controla_atestado { get; set; }
        public string tipo_controle { get; set; }
        public bool? ativo { get; set; }
        public int? rele_entrada { get; set; }
        public int? rele_saida { get; set; }
        public int? rele_ambos { get; set; }
        public int? leitor_cofre { get; set; }
        public string modo_controladora { get; set; }
        public bool controle_acesso { get; set; }
        public bool autorizacao_acesso { get; set; }
        public string login { get; set; }
        public string senha { get; set; }
        /// <summary>
        /// long? rather than int, so it can hold values above int.MaxValue.
        /// </summary>
        public long? servidor_id { get; set; }
        public string server_ip { get; set; }
        public int? server_port { get; set; }
        public string public_key { get; set; }
        public int? modelo_equipamento { get; set; }
        public int? receptor_saida_impressao { get; set; }
        public bool? cartao_virtual { get; set; }
        /// <summary>
        /// These three are strings, so no date or number parsing happens here.
        /// </summary>
        public string ultima_interacao { get; set; }
        public string ultimo_evento { get; set; }
        public string quantidade_dispositivo { get; set; }
        public int? status { get; set; } //Código de Conexão com o Dispositivo. 1- Sucesso / 0- Negado 
        public string status_mensagem { get; set; }//Mensagem com a descrição do status.
        public string url_rtsp { get; set; }//Endereço RTSP do dispositivo de video.
        public string firmware { get; set; }//Versão do firmware
        public int? pessoa { get; set; }
        /// <summary>
        /// Defaults to 0 rather than null. It becomes null only when set that way explicitly.
        /// </summary>
        public int? id_biometria { get; set; } = 0;
        /// <summary>
        /// Non-nullable, so it is DateTime.MinValue when unset, unlike the nullable dt_update.
        /// </summary>
        public DateTime dt_hora { get; set; }
        public DateTime? dt_update { get; set; }
        public bool? atualizar_modulo { get; set; }
        public string modelo_nome { get; set; }
        public int? limite_registros { get; set; }
        public int? pre_cadastro_margem { get; set; }

        /// <summary>
        /// Like id_biometria, starts at 0 even though the type allows null.
        /// </summary>
        public int? indice { get; set; } = 0;
    }
}
