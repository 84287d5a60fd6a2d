/*
 * Maps one access-authorization row as an Entity Framework entity. Rows have a database-generated
 * local key, a separately unique autorizacao_acesso number, and optional links to Unidade,
 * Visitante and Reserva through nullable foreign keys. Entity Framework fills rows through the
 * empty constructor, while code that creates a row passes every plain column to the full
 * constructor. Each row carries its own sincronizado flag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiveMex.DB.Model
{
    public class AutorizacaoAcesso
    {
        /// <summary>
        /// id_local has no DatabaseGenerated option, so by Entity Framework convention this int key
        /// is generated by the database on insert; the full constructor never sets it.
        /// </summary>
        [Key]
        public int id_local { get; set; }

        /// <summary>
        /// Unique index: saving two rows with the same autorizacao_acesso value fails, and that
        /// includes two rows both left at the default 0.
        /// </summary>
        [Index(IsUnique = true)]
        public int autorizacao_acesso { get; set; }
        public int condominio_id { get; set; }

        /// <summary>
        /// unidade_id backs the unidade navigation; because it is nullable, the relationship is
        /// optional and a row may have no Unidade.
        /// </summary>
        [ForeignKey("unidade")]
        public int? unidade_id { get; set; }
        public virtual Unidade unidade { get; set; }

        public int? area_id { get; set; }

        /// <summary>
        /// The mapped link to Visitante runs through visitante_id_local, while visitante_id below
        /// is a plain column with no relationship attached.
        /// </summary>
        [ForeignKey("visitante")]
        public int? visitante_id_local { get; set; }
        public virtual Visitante visitante { get; set; }

        public int? visitante_id { get; set; }
        public int? visitante_tipo_id { get; set; }

        public string nome { get; set; }
        public string nome_busca { get; set; }
        public string documento { get; set; }
        public string documento_tipo { get; set; }
        public DateTime? dt_inicio { get; set; }
        public DateTime? dt_fim { get; set; }
        public DateTime dthora { get; set; }
        public DateTime? dt_update { get; set; }
        public bool sincronizado { get; set; }
        public int? pessoa { get; set; }
        public string observacao { get; set; }
        public bool ativo { get; set; }
        public string foto { get; set; }
        public string veiculo_marca_modelo { get; set; }
        public string veiculo_cor { get; set; }
        public string veiculo_placa { get; set; }

        public bool? interfonar { get; set; }

        public int? status { get; set; }
        /// <summary>
        /// reserva_id is the nullable foreign key for reserva, so a row may exist without a
        /// Reserva.
        /// </summary>
        [ForeignKey("reserva")]
        public int? reserva_id { get; set; }
        public virtual Reserva reserva { get; set; }

        /// <summary>
        /// galeria has no foreign key attribute on this side, so its mapping comes from Galeria;
        /// neither constructor initializes it, so it stays null until loaded or assigned.
        /// </summary>
        public virtual ICollection<Galeria> galeria { get; set; }


        /// <summary>
        /// Parameterless constructor that Entity Framework needs to build rows read from the
        /// database.
        /// </summary>
        public AutorizacaoAcesso()
        {

        }

        /// <summary>
        /// Copies each argument into its property of the same name; id_local, the navigation
        /// properties and galeria are left unset, so the database supplies the key on insert.
        /// </summary>
        public AutorizacaoAcesso(int autorizacao_acesso, int condominio_id, int? unidade_id, int? area_id,
            int? visitante_id_local, int? visitante_id, int? reserva_id, string nome, string nome_busca, 
            string documento, DateTime? dt_inicio, DateTime? dt_fim, DateTime dthora, int? pessoa, 
            DateTime? dt_update, bool sincronizado, string observacao, bool ativo,
            string foto, string veiculo_marca_modelo, string veiculo_cor, string veiculo_placa,
            string documento_tipo, int? visitante_tipo_id, bool? interfonar, int? status)
        {
            this.autorizacao_acesso = autorizacao_acesso;
            this.condominio_id = condominio_id;
            this.unidade_id = unidade_id;
            this.area_id = area_id;
            this.visitante_id_local = visitante_id_local;
            this.visitante_id = visitante_id;
            this.reserva_id = reserva_id;
            this.nome = nome;
            this.nome_busca = nome_busca;
            this.documento = documento;
            this.dt_inicio = dt_inicio;
            this.dt_fim = dt_fim;
            this.dthora = dthora;
            this.pessoa = pessoa;
            this.dt_update = dt_update;
            this.sincronizado = sincronizado;
            this.observacao = observacao;
            this.ativo = ativo;
            this.foto = foto;
            this.veiculo_marca_modelo = veiculo_marca_modelo;
            this.veiculo_cor = veiculo_cor;
            this.veiculo_placa = veiculo_placa;
            this.documento_tipo = documento_tipo;
            this.visitante_tipo_id = visitante_tipo_id;
            this.interfonar = interfonar;
            this.status = status;
        }
    }
}
