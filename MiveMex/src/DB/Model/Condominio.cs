/*
 * Maps each Condominio row as an entity keyed by a caller-supplied condominio number and holding
 * that condominio's settings as flags, codes and text. The class declares no constructor, so rows
 * are filled property by property, either by Entity Framework on load or by calling code.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiveMex.DB.Model {
    public class Condominio {
        /// <summary>
        /// DatabaseGeneratedOption.None means the key must be set before insert, and a duplicate
        /// value conflicts.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int condominio { get; set; }

        public string campos_obrigatorios_visitante { get; set; }

        public string nome { get; set; }
        public string nome_curto { get; set; }

        public string nome_busca { get; set; }

        public int cartao_tipo { get; set; }

        public string facility_code { get; set; }

        public bool cadastradora_linear { get; set; }

        /// <summary>
        /// Nullable columns such as timeout_passagem map to NULL when left unset, while the plain
        /// bool columns default to false.
        /// </summary>
        public int? timeout_passagem { get; set; }

        public bool operar_offline { get; set; }

        public string uf_padrao { get; set; }

        public bool controle_acesso_ativo { get; set; }

        public bool autorizacao_acesso_ativo { get; set; }

        public bool controle_vagas_ativo { get; set; }

        public bool vagas_ignorar_moto { get; set; }

        /// <summary>
        /// facial_morador and facial_visitante are three-state, so null has to be handled apart
        /// from false.
        /// </summary>
        public bool? facial_morador { get; set; }

        public bool? facial_visitante { get; set; }

        public DateTime? dtCadastro { get; set; }

        public int? qr_code_cript { get; set; }

        public bool avisa_correspondencia { get; set; }

        public bool carrega_ultima_visita { get; set; }

        public int? controle_vagas_tipo { get; set; }

        public bool edicao_documento { get; set; }

        public bool interfonar { get; set; }

        /// <summary>
        /// ativo is a string here, unlike the bool ativo on the other entities, so any check
        /// against it compares text.
        /// </summary>
        public string ativo { get; set; }

        public int? evento_inadiplente { get; set; }

        public bool signalr_web { get; set; }

        public string visitante_tipo_documento { get; set; }

        /// <summary>
        /// cond_pai is a plain nullable int with no relationship mapped, so no foreign key
        /// constrains its value.
        /// </summary>
        public int? cond_pai { get; set; }

        public int? tipo { get; set; }

        public bool sinc_reserva { get; set; }

        public bool pre_cadastra_visitante { get; set; }

        public int controle_vagas_ativacao { get; set; }

        public int? controle_vagas_tipo_n { get; set; }

        public string logo { get; set; }

        public string fuso_horario { get; set; }

        public string cor_app { get; set; }
    }
}
