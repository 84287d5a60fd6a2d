/*
 * Module record for a condominium. It holds a network address and port, login and senha, a server
 * address and id, firmware, assorted option flags, a setup byte blob, last-activity times, status
 * and sync flags. It links optionally to a ModuloTipo and to a ReceptorSaida. DispositivoModulo
 * and ModuloHistorico rows point back to it through their modulo_id_local keys.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiveMex.DB.Model
{
    public class Modulo
    {
        /// <summary>
        /// Generated local key. The modulo_id_local foreign keys elsewhere reference this value,
        /// not modulo.
        /// </summary>
        [Key]
        public int id_local { get; set; }
        /// <summary>
        /// Unique, non-nullable number, so inserting a second Modulo with the same value fails at
        /// the database.
        /// </summary>
        [Index(IsUnique = true)]
        public int modulo { get; set; }
        public int condominio_id { get; set; }
        public string nome { get; set; }
        public string ip { get; set; }
        public int porta { get; set; }
        /// <summary>
        /// Optional, so a module may exist without a type.
        /// </summary>
        [ForeignKey("modulo_tipo")]
        public int? modulo_tipo_id { get; set; }
        public virtual ModuloTipo modulo_tipo { get; set; }
        public string login { get; set; }
        public string senha { get; set; }
        public string servidor_ip { get; set; }
        public int? servidor_porta { get; set; }
        public long? servidor_id { get; set; }
        public string public_key { get; set; }
        public string firmware { get; set; }
        public bool? atz_receptor { get; set; }
        public int? id_biometria { get; set; }
        public bool? validacao_online { get; set; }
        public int? indice { get; set; }
        public bool controla_atestado { get; set; }
        public string tipo_controle { get; set; }
        public string modo_catraca { get; set; }
        /// <summary>
        /// Raw byte blob, stored as given.
        /// </summary>
        public byte[] setup { get; set; }
        public int? modelo { get; set; }
        public bool? cartao_virtual { get; set; }
        /// <summary>
        /// Optional foreign key to ReceptorSaida.
        /// </summary>
        [ForeignKey("receptor_saida_impressao")]
        public int? receptor_saida_impressao_id { get; set; }
        public virtual ReceptorSaida receptor_saida_impressao { get; set; }
        public string url_rtsp { get; set; }
        public string identificador_equipamento { get; set; }
        /// <summary>
        /// These three timestamps start null and the constructor does not set them. They stay null
        /// until other code assigns them.
        /// </summary>
        public DateTime? data_ultima_interacao { get; set; } = null;
        public DateTime? data_ultimo_evento { get; set; } = null;
        public DateTime? data_ultima_leitura { get; set; } = null;
        /// <summary>
        /// Nullable status code, paired with status_mensagem. The constructor leaves both null.
        /// </summary>
        public int? status { get; set; }
        public string status_mensagem { get; set; }
        public bool sincronizado { get; set; }
        public bool ativo { get; set; }
        public int? pessoa_criacao { get; set; }
        public DateTime dt_insert { get; set; }
        public DateTime? dt_update { get; set; }
        /// <summary>
        /// A flag separate from sincronizado; the constructor takes each as its own argument.
        /// </summary>
        public bool sincronizado_edicao { get; set; }
        public string modelo_nome { get; set; }
        public int? limite_registros { get; set; }
        public int? pre_cadastro_margem { get; set; }
        public Modulo()
        {
        }

        /// <summary>
        /// Fills every stored field except id_local, firmware, status, status_mensagem and the
        /// three last-activity dates. Navigation properties are left unset.
        /// </summary>
        public Modulo(int modulo, int condominio_id, string nome, string ip, int porta, int? modulo_tipo_id, string login, string senha, string servidor_ip, int? servidor_porta, long? servidor_id, string public_key, bool? atz_receptor, int? id_biometria, bool? validacao_online, int? indice, bool controla_atestado, string tipo_controle, string modo_catraca, byte[] setup, int? modelo, bool? cartao_virtual, int? receptor_saida_impressao_id, string url_rtsp, string identificador_equipamento, bool sincronizado, bool ativo, int? pessoa_criacao, DateTime dt_insert, DateTime? dt_update, bool sincronizado_edicao, string modelo_nome, int? limite_registros, int? pre_cadastro_margem)
        {
            this.modulo = modulo;
            this.condominio_id = condominio_id;
            this.nome = nome;
            this.ip = ip;
            this.porta = porta;
            this.modulo_tipo_id = modulo_tipo_id;
            this.login = login;
            this.senha = senha;
            this.servidor_ip = servidor_ip;
            this.servidor_porta = servidor_porta;
            this.servidor_id = servidor_id;
            this.public_key = public_key;
            this.atz_receptor = atz_receptor;
            this.id_biometria = id_biometria;
            this.validacao_online = validacao_online;
            this.indice = indice;
            this.controla_atestado = controla_atestado;
            this.tipo_controle = tipo_controle;
            this.modo_catraca = modo_catraca;
            this.setup = setup;
            this.modelo = modelo;
            this.cartao_virtual = cartao_virtual;
            this.receptor_saida_impressao_id = receptor_saida_impressao_id;
            this.url_rtsp = url_rtsp;
            this.identificador_equipamento = identificador_equipamento;
            this.sincronizado = sincronizado;
            this.ativo = ativo;
            this.pessoa_criacao = pessoa_criacao;
            this.dt_insert = dt_insert;
            this.dt_update = dt_update;
            this.sincronizado_edicao = sincronizado_edicao;
            this.modelo_nome = modelo_nome;
            this.limite_registros = limite_registros;
            this.pre_cadastro_margem = pre_cadastro_margem;
        }
    }
}
