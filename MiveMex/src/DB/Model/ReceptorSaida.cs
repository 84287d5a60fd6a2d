/*
 * Entity for one output of a Receptor, holding its direction, number, relay, and many behaviour
 * flags and limits. Its key receptor_saida is caller-supplied. Each output must reference a
 * Receptor, may point to another ReceptorSaida through receptor_saida_acionamento, and may
 * reference an Area. The constructor copies each argument and turns two nullable flags into plain
 * booleans.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiveMex.DB.Model
{
    public class ReceptorSaida
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [System.ComponentModel.DataAnnotations.Key]
        public int receptor_saida { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("receptor")]
        public int receptor_id { get; set; }

        public virtual Receptor receptor { get; set; }

        public String direcao { get; set; }

        public String nome { get; set; }

        public int numero { get; set; }

        public bool aciona_rele { get; set; }

        public int rele { get; set; }

        /// <summary>
        /// Self-reference to the same table. It is nullable, so an output may name another
        /// ReceptorSaida or none.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("receptor_saida_acionamento")]
        public int? receptor_saida_acionamento_id { get; set; }

        public virtual ReceptorSaida receptor_saida_acionamento { set; get; }

        public bool valida_atestado { get; set; }

        public bool cofre { get; set; }

        public bool baixa_visitante { get; set; }

        public bool acionamento_autorizacao_acesso { get; set; }

        public bool som_evento { get; set; }
        public bool controla_vaga { get; set; }

        public bool marca_acesso { get; set; }

        public bool ativo { get; set; }

        public String identificador { get; set; }

        public bool avisa_correspondencia { get; set; }

        public int? bloqueia_idade_ate { get; set; }

        /// <summary>
        /// Nullable foreign key, so an output may have no Area at all.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("area")]
        public int? area_id { get; set; }
        public virtual Area area { get; set; }

        /// <summary>
        /// Int16 rather than bool, so it holds a small number rather than only on or off;
        /// tempo_antipassback beside it is a nullable double.
        /// </summary>
        public Int16 antipassback { get; set; }

        public double? tempo_antipassback { get; set; }

        public int? acionamento_tipo { get; set; }

        public int? restricao_bloco_tipo { get; set; }

        public bool pre_cadastra_visitante { get; set; }

        public string filtro_evento { get; set; }

        public int? acesso_inadiplente { get; set; }

        public double? tempo_timeout_sensor_porta { get; set; }

        /// <summary>
        /// Stays nullable both here and in the constructor, unlike encomenda_publica and gravacao.
        /// </summary>
        public bool? emprestimo { get; set; }

        public bool encomenda_publica { get; set; }

        public bool gravacao { get; set; }

        public ReceptorSaida() { }

        /// <summary>
        /// Parameter order differs from property order (for example, controla_vaga comes after
        /// tempo_antipassback), so positional callers must match this list.
        /// </summary>
        public ReceptorSaida(int receptor_saida, int receptor_id, string direcao, string nome, int numero, bool aciona_rele, int rele, int? receptor_saida_acionamento_id, bool valida_atestado, bool cofre, bool baixa_visitante, bool acionamento_autorizacao_acesso, bool som_evento, bool marca_acesso, bool ativo, string identificador, bool avisa_correspondencia, int? bloqueia_idade_ate, int? area_id, Int16 antipassback, double? tempo_antipassback, bool controla_vaga, int? acionamento_tipo, int? restricao_bloco_tipo, bool pre_cadastra_visitante, string filtro_evento, int? acesso_inadiplente, double? tempo_timeout_sensor_porta, bool? emprestimo, bool? encomenda_publica, bool? gravacao)
        {
            this.receptor_saida = receptor_saida;
            this.receptor_id = receptor_id;
            this.direcao = direcao;
            this.nome = nome;
            this.numero = numero;
            this.aciona_rele = aciona_rele;
            this.rele = rele;
            this.receptor_saida_acionamento_id = receptor_saida_acionamento_id;
            this.valida_atestado = valida_atestado;
            this.cofre = cofre;
            this.baixa_visitante = baixa_visitante;
            this.acionamento_autorizacao_acesso = acionamento_autorizacao_acesso;
            this.som_evento = som_evento;
            this.marca_acesso = marca_acesso;
            this.ativo = ativo;
            this.identificador = identificador;
            this.avisa_correspondencia = avisa_correspondencia;
            this.bloqueia_idade_ate = bloqueia_idade_ate;
            this.area_id = area_id;
            this.antipassback = antipassback;
            this.tempo_antipassback = tempo_antipassback;
            this.controla_vaga = controla_vaga;
            this.acionamento_tipo = acionamento_tipo;
            this.restricao_bloco_tipo = restricao_bloco_tipo;
            this.pre_cadastra_visitante = pre_cadastra_visitante;
            this.filtro_evento = filtro_evento;
            this.acesso_inadiplente = acesso_inadiplente;
            this.tempo_timeout_sensor_porta = tempo_timeout_sensor_porta;
            this.emprestimo = emprestimo;
            // These two arguments arrive as bool? but the properties are bool, so
            // GetValueOrDefault maps null to false: passing null for gravacao stores false, and
            // passing true stores true.
            this.encomenda_publica = encomenda_publica.GetValueOrDefault();
            this.gravacao = gravacao.GetValueOrDefault();
        }
    }
}
