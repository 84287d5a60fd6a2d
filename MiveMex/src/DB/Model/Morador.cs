/*
 * Resident record that ties a person to a condominium unit and a resident type. It also holds an
 * optional vehicle, a nullable dentro_condominio flag, active and sync flags, and the person ids
 * pessoa_cadastro and pessoa_exclusao. The pessoa and veiculo links are each held both as a plain
 * id and as a local foreign key. The unidade and morador_tipo links use only required foreign
 * keys. Galeria rows relate to a resident through their morador_id_local key.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MiveMex.DB.Model
{
    public class Morador
    {
        [Key]
        public int id_local { get; set; }
        /// <summary>
        /// Unique index on the nullable morador number, so a duplicate value is rejected on save.
        /// </summary>
        [Index(IsUnique = true)]
        public int? morador { get; set; }
        public int condominio_id { get; set; }
        public int? pessoa_id { get; set; }
        [ForeignKey("pessoa")]
        public int? pessoa_id_local { get; set; }
        public virtual Pessoa pessoa { get; set; }
        public int? veiculo_id { get; set; }
        [ForeignKey("veiculo")]
        public int? veiculo_id_local { get; set; }
        public virtual Veiculo veiculo { get; set; }
        /// <summary>
        /// Required, so every resident must reference an existing Unidade.
        /// </summary>
        [ForeignKey("unidade")]
        public int unidade_id { get; set; }
        public virtual Unidade unidade { get; set; }
        [ForeignKey("morador_tipo")]
        public int morador_tipo_id { get; set; }
        public virtual MoradorTipo morador_tipo { get; set; }
        /// <summary>
        /// Nullable, and the full constructor never sets it, so it is null on constructed
        /// instances.
        /// </summary>
        public bool? dentro_condominio { get; set; }
        public bool ativo { get; set; }
        public DateTime dt_insert { get; set; }
        public DateTime? dt_update { get; set; }
        public bool sincronizado { get; set; }
        public string origem { get; set; }
        public int? pessoa_cadastro { get; set; }
        public int? pessoa_exclusao { get; set; }
        public int? ordem_telefone { get; set; }
        /// <summary>
        /// Neither constructor creates these collections, so they are null on an instance made with
        /// new until assigned.
        /// </summary>
        public virtual ICollection<Veiculo> Veiculos { get; set; }
        public virtual ICollection<Galeria> galeria { get; set; }
        public Morador()
        {

        }
        /// <summary>
        /// The tipo argument fills morador_tipo_id. The constructor leaves dentro_condominio,
        /// id_local and the navigation properties unset.
        /// </summary>
        public Morador(int? morador, int condominio_id, int? pessoa_id, int? pessoa_id_local, int? veiculo_id, int? veiculo_id_local, int unidade_id, int tipo, bool ativo, DateTime dt_insert, DateTime? dt_update, bool sincronizado, string origem, int? pessoa_cadastro, int? pessoa_exclusao, int? ordem_telefone)
        {
            this.morador = morador;
            this.condominio_id = condominio_id;
            this.pessoa_id = pessoa_id;
            this.pessoa_id_local = pessoa_id_local;
            this.veiculo_id = veiculo_id;
            this.veiculo_id_local = veiculo_id_local;
            this.unidade_id = unidade_id;
            this.morador_tipo_id = tipo;
            this.ativo = ativo;
            this.dt_insert = dt_insert;
            this.dt_update = dt_update;
            this.sincronizado = sincronizado;
            this.origem = origem;
            this.pessoa_cadastro = pessoa_cadastro;
            this.pessoa_exclusao = pessoa_exclusao;
            this.ordem_telefone = ordem_telefone;
        }
    }
}
