/*
 * Holds one output's configuration keyed by ica_receptor_saida under ica_receptor. It has a
 * direcao string, a rele number and many feature switches, some plain bool and some bool?, plus
 * antipassback, timeout and filter settings.
 */
namespace Integrador.Sincronismo.Models
{
    public class ReceptorSaida
    {
        public int ica_receptor_saida { get; set; }
        public int ica_receptor { get; set; }
        public string direcao { get; set; }
        public string nome { get; set; }
        public int saida { get; set; }
        public bool aciona_rele { get; set; }
        public int rele { get; set; }
        public int? ica_receptor_saida_acionamento { get; set; }
        public bool valida_atestado { get; set; }
        public bool cofre { get; set; }
        public bool baixa_visitante { get; set; }
        public bool acionamento_autorizacao_acesso { get; set; }
        public bool ativo { get; set; }
        public bool alerta_sonoro { get; set; }
        /// <summary>
        /// Plain bool fields read false when unset. The bool? fields (controla_vaga,
        /// avisoCorrespondencia, pre_cadastra_visitante, encomenda_publica, gravacao) can also be
        /// null, so null needs its own handling.
        /// </summary>
        public bool? controla_vaga { get; set; }
        public bool marca_acesso { get; set; }
        public bool? avisoCorrespondencia { get; set; }//(Bit) Aviso à correspondência 
        public string identificador { get; set; }
        public int? bloqueia_idade_ate { get; set; }
        /// <summary>
        /// <para>0 = Android / QrCode</para>
        /// <para>1 = Faceware</para>
        /// <para>2 = Tablet Android Face</para>    
        /// </summary>
        public int? recurso { get; set; }
        /// <summary>
        /// Declared int? here but short in Grupo, so copying this value into Grupo needs a null
        /// check and a cast.
        /// </summary>
        public int? antipassback { get; set; }
        public double? tempo_antipassback { get; set; }
        public int? acionamento_tipo { get; set; }
        public int? restricao_bloco_tipo { get; set; }
        public bool? pre_cadastra_visitante { get; set; }
        /// <summary>
        /// A free string, so no filter syntax is checked here.
        /// </summary>
        public string filtro_evento { get; set; }
        public int? acesso_inadimplente { get; set; }
        public double? tempo_timeout_sensor_porta { get; set; }
        public bool? encomenda_publica { get; set; }
        public bool? gravacao { get; set; }

    }

}
