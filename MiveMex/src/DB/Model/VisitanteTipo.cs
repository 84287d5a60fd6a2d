using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.Entity.Spatial;
using MiveMex.DB.Persistence.Repositories;

namespace MiveMex.DB.Model
{
    /// <summary>
    /// [vdsVWVisitanteTipo]
    ///
    /// Tipos de Visitante
    /// </summary>
    public class VisitanteTipo
    {
        /// <summary>
        /// [vdsVWVisitanteTipoVideitanteTipo]
        ///
        /// Tipo
        /// </summary>
        public int visitante_tipo { get; set; }

        /// <summary>
        /// [vdsVWVisitanteTipoNome]
        ///
        /// Nome
        /// </summary>
        public string nome { get; set; }

        /// <summary>
        /// [vdsVWVisitanteTipoCofre]
        ///
        /// Cofre
        /// </summary>
        public bool cofre { get; set; }

        /// <summary>
        /// [vdsVWVisitanteTipoGrupo]
        ///
        /// Grupo
        /// </summary>
        public int? grupo { get; set; }

        /// <summary>
        /// [vdsVWVisitanteTipoIdIntegracao]
        ///
        /// Id Integração
        /// </summary>
        public string id_integracao { get; set; }

        /// <summary>
        /// [vdsVWVisitanteTipoAtivo]
        ///
        /// Ativo
        /// </summary>
        public bool ativo { get; set; }

        /// <summary>
        /// [vdsVWVisitanteTipoDataUpdate]
        ///
        /// Data de alteração
        /// </summary>
        public DateTime? dt_update { get; set; }

        /// <summary>
        /// [vdsVWVisitanteTipoValidade]
        /// [S|N]
        ///
        /// Validade
        /// </summary>
        public string validade { get; set; }

        /// <summary>
        /// [vdsVWVisitanteTipoPerfil]
        /// [0|1]
        ///
        /// Perfil
        /// </summary>
        public string perfil { get; set; }

        /// <summary>
        /// [vdsVWVisitanteTipoArea]
        ///
        /// Área
        /// </summary>
        public int? area { get; set; }

        /// <summary>
        /// [vdsVWVisitanteTipoAreas]
        /// [5|9|1]
        ///
        /// Permissões
        /// </summary>
        public string areas { get; set; }

        /// <summary>
        /// ID da aplicação
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int visitante_tipo_condominio_id { get; set; }

        /// <summary>
        /// ID do condomínio
        /// </summary>
        public int condominio_id { get; set; }

        /// <summary>
        /// Parameterless constructor required by Entity Framework to materialize rows.
        /// </summary>
        public VisitanteTipo() { }

        #region Construtor

        /// <summary>
        /// The key is visitante_tipo_condominio_id, not visitante_tipo. The same visitor type can
        /// appear once per condominium, and the caller must supply a unique key.
        /// </summary>
        public VisitanteTipo(int visitante_tipo, string nome, bool cofre, int? grupo, string id_integracao, bool ativo, DateTime? dt_update, string validade, string perfil, int? area, string areas, int visitante_tipo_condominio_id, int condominio_id)
        {
            this.visitante_tipo = visitante_tipo;
            this.nome = nome;
            this.cofre = cofre;
            this.grupo = grupo;
            this.id_integracao = id_integracao;
            this.ativo = ativo;
            this.dt_update = dt_update;
            this.validade = validade;
            this.perfil = perfil;
            this.area = area;
            // areas is kept as a raw string list, e.g. "5|9|1"; it is not parsed here.
            this.areas = areas;
            this.visitante_tipo_condominio_id = visitante_tipo_condominio_id;
            this.condominio_id = condominio_id;
        }

        #endregion
    }
}
