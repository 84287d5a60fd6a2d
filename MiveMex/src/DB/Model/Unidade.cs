/*
 * Entity for a unit inside a Bloco, with names, type, ordering, status, parent and lessor
 * references, flags and notes. The key unidade is caller-supplied, and bloco_id is a required
 * foreign key. The constructor copies each argument to the same-named property, but in an order
 * that differs from the property order.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiveMex.DB.Model
{
    public class Unidade
    {
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        [System.ComponentModel.DataAnnotations.Key]
        public int unidade { get; set; }

        [System.ComponentModel.DataAnnotations.Schema.ForeignKey("bloco")]
        public int bloco_id { get; set; }

        public virtual Bloco bloco { get; set; }
        public string nome { get; set; }
        public string nome_ca { get; set; }
        public string nome_busca { get; set; }
        public int tipo { get; set; }
        public string ordem { get; set; }
        /// <summary>
        /// Typed as the Enumeration.UnidadeStatus enum, which EF stores as its underlying integer.
        /// </summary>
        public Enumeration.UnidadeStatus status { get; set; }
        /// <summary>
        /// unidade_pai and unidade_locadora are plain nullable ints, not mapped foreign keys, so EF
        /// neither loads nor checks the units they name.
        /// </summary>
        public int? unidade_pai { get; set; }
        public int? unidade_locadora { get; set; }
        public bool ativo { get; set; }
        public DateTime? dt_update { get; set; }

        public bool sincronizado { get; set; }

        public int? cond { get; set; }
        public bool correspondencia_ativa { get; set; }

        public string armario_id { get; set; }

        /// <summary>
        /// Nullable, so null is a third state separate from false.
        /// </summary>
        public bool? inadimplente { get; set; }

        public string observacao { get; set; }

        public bool interfonar { get; set; }

        public int? totem_liberacao_modo { get; set; }

        public Unidade() { }

        /// <summary>
        /// cond comes first and nome_busca near the end, unlike the property order, so positional
        /// callers must follow this list.
        /// </summary>
        public Unidade(int? cond, int unidade, int bloco_id, string nome, string nome_ca, int tipo, string ordem, Enumeration.UnidadeStatus status, int? unidade_pai, int? unidade_locadora, bool ativo, DateTime? dt_update, bool sincronizado, bool correspondencia_ativa, string armario_id, bool? inadimplente, string observacao, string nome_busca, bool interfonar, int? totem_liberacao_modo)
        {
            this.cond = cond;
            this.unidade = unidade;
            this.bloco_id = bloco_id;
            this.nome = nome;
            this.nome_ca = nome_ca;
            this.tipo = tipo;
            this.ordem = ordem;
            this.status = status;
            this.unidade_pai = unidade_pai;
            this.unidade_locadora = unidade_locadora;
            this.ativo = ativo;
            this.dt_update = dt_update;
            this.sincronizado = sincronizado;
            this.correspondencia_ativa = correspondencia_ativa;
            this.armario_id = armario_id;
            this.inadimplente = inadimplente;
            this.observacao = observacao;
            this.nome_busca = nome_busca;
            this.interfonar = interfonar;
            this.totem_liberacao_modo = totem_liberacao_modo;
        }
    }
}
