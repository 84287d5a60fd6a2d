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
    /// [VdsVWVisitanteDestino]
    /// 
    /// Visitante Destinos
    /// </summary>
    public class VisitanteDestino
    {
        /// <summary>
        /// Chave primaria local
        /// </summary>
        [Key]
        public int id_local { get; set; }

        /// <summary>
        /// Chave primária
        /// </summary>
        [Index(IsUnique = true)]
        public int? visitante_destino { get; set; }

        /// <summary>
        /// Chave estrangeira do visitante
        /// </summary>
        public int? visitante_id { get; set; }

        /// <summary>
        /// Chave estrangeira do visitante primary key local
        /// </summary>
        [ForeignKey("visitante")]
        public int? visitante_id_local { get; set; }

        /// <summary>
        /// Relação das chaves estrangeiras 'visitante_id', 'visitante_access_level_id' com ObjetoLocal
        /// Local
        /// </summary>
        public virtual Visitante visitante { get; set; }

        /// <summary>
        /// [vdsVWVisitanteDestinoDestinoTipo]
        /// [0|1|] 
        /// 0 = Interfonar_Morador
        /// 1 = Interfonar_Unidade
        /// 2 = Prestar_Serviço
        /// 
        /// Tipo
        /// </summary>
        public int? tipo_id { get; set; }

        /// <summary>
        /// [vdsVWVisitanteDestinoDestinoTipo]
        /// [0|1|2]
        /// 0 = Morador
        /// 1 = Condomínio
        /// 2 = Área
        /// 
        /// Tipo
        /// </summary>
        public int? destino_tipo_id { get; set; }

        /// <summary>
        /// [vdsVWVisitanteDestinoDestinoMorador]
        /// [Chave estrangeira 'destino_morador_id']
        /// 
        /// Morador
        /// </summary>
        public int? destino_morador_id { get; set; }

        /// <summary>
        /// Relação das chaves estrangeiras 'destino_morador_id', 'destino_unidade_id', 'destino_area_id' com ObjetoLocal
        /// Local
        /// </summary>
        [ForeignKey("destino_morador")]
        public int? destino_morador_id_local { get; set; }

        /// <summary>
        /// Relação das chaves estrangeiras 'destino_morador_id', 'destino_unidade_id', 'destino_area_id' com ObjetoLocal
        /// Local
        /// </summary>
        public virtual Morador destino_morador { get; set; }

        /// <summary>
        /// [vdsVWVisitanteDestinoDestinoUnidade]
        /// [Chave estrangeira 'destino_unidade_id']
        /// 
        /// Unidade
        /// </summary>
        [ForeignKey("destino_unidade")]
        public int? destino_unidade_id { get; set; }

        /// <summary>
        /// Relação das chaves estrangeiras 'destino_morador_id', 'destino_unidade_id', 'destino_area_id' com ObjetoLocal
        /// Local
        /// </summary>
        public virtual Unidade destino_unidade { get; set; }

        /// <summary>
        /// [vdsVWVisitanteDestinoDestinoCondominio]
        /// 
        /// Condomínio
        /// </summary>
        public int? destino_condominio_id { get; set; }

        /// <summary>
        /// [vdsVWVisitanteDestinoDestinoArea]
        /// [Chave estrangeira 'destino_area_id']
        /// 
        /// Área
        /// </summary>
        [ForeignKey("destino_area")]
        public int? destino_area_id { get; set; }

        /// <summary>
        /// Relação das chaves estrangeiras 'destino_morador_id', 'destino_unidade_id', 'destino_area_id' com ObjetoLocal
        /// Local
        /// </summary>
        public virtual Area destino_area { get; set; }

        /// <summary>
        /// Chave estrangeira 'reserva_id'
        /// 
        /// Reserva
        /// </summary>
        [ForeignKey("reserva")]
        public int? reserva_id { get; set; }

        /// <summary>
        /// Relação das chaves estrangeiras 'reserva_id' com ObjetoLocal
        /// Local
        /// </summary>
        public virtual Reserva reserva { get; set; }

        /// <summary>
        /// Nome do Morador/Unidade/Condomínio/Área/Reserva
        /// Nome do Morador
        /// Nome da Unidade
        /// Nome do Condomínio
        /// Nome da Area
        /// Nome da Reserva
        /// </summary>
        public string destino_nome { get; set; }

        /// <summary>
        /// [vdsVWVisitanteDestinoDataInicio]
        /// 
        /// Data Inicio
        /// </summary>
        public DateTime? dt_ini { get; set; }

        /// <summary>
        /// [vdsVWVisitanteDestinoDataFim]
        /// 
        /// Data Fim
        /// </summary>
        public DateTime? dt_fim { get; set; }

        /// <summary>
        /// Autorizado por
        /// </summary>
        public string autorizado_por { get; set; }

        /// <summary>
        /// Visita finalizada
        /// </summary>
        public bool finalizada { get; set; }

        /// <summary>
        /// [vdsVWVisitanteDestinoPessoaInsert]
        ///
        /// Pessoa que criou o objeto
        /// </summary>
        public int? pessoa_insert { get; set; }

        /// <summary>
        /// [vdsVWVisitanteDestinoPessoaFinalizacao]
        ///
        /// Pessoa que finalizou o novo objeto
        /// </summary>
        public int? pessoa_finalizacao { get; set; }

        /// <summary>
        /// [vdsVWVisitanteDestinoDataInsert]
        /// 
        /// Cadastro
        /// </summary>
        public DateTime dt_insert { get; set; }

        /// <summary>
        /// [vdsVWVisitanteDestinoDataUpdate]
        /// 
        /// Alteração
        /// </summary>
        public DateTime? dt_update { get; set; }
        
        /// <summary>
        /// Sincronizado com o milatia
        /// true|false
        ///
        /// Sincronizado
        /// </summary>
        public bool sincronizado { get; set; }

        /// <summary>
        /// Condomínio onde aconteceu o cadastro do visitante destino
        /// </summary>
        public int? condominio_origem { get; set; }

        /// <summary>
        /// Liberação do morador sobre o acesso do visitante ao condomínio
        /// </summary>
        public int? liberacao_status { get; set; }

        /// <summary>
        /// Data da liberação
        /// </summary>
        public DateTime? liberacao_data { get; set; }

        /// <summary>
        /// Pessoa que realizou a liberação
        /// </summary>
        public int? liberacao_pessoa { get; set; }

        /// <summary>
        /// Parameterless constructor required by Entity Framework to materialize rows.
        /// </summary>
        public VisitanteDestino() { }

        #region Construtor

        /// <summary>
        /// Each destination has both a server key and a local key for the visitor and for the
        /// resident. Only the local keys, and the direct unit, area and reservation keys, back
        /// navigation properties.
        /// </summary>
        public VisitanteDestino(int? visitante_destino, int? visitante_id, int? visitante_id_local, int? tipo_id, int? destino_tipo_id, int? destino_morador_id, int? destino_morador_id_local, int? destino_unidade_id, int? destino_condominio_id, int? destino_area_id, string destino_nome, DateTime? dt_ini, DateTime? dt_fim, string autorizado_por, bool finalizada, int? pessoa_insert, int? pessoa_finalizacao, DateTime dt_insert, DateTime? dt_update, bool sincronizado, int? reserva_id, int? condominio_origem, int? liberacao_status, DateTime? liberacao_data, int? liberacao_pessoa)
        {
            this.visitante_destino = visitante_destino;
            this.visitante_id = visitante_id;
            // visitante_id_local is what links this row to Visitante in EF; visitante_id is stored
            // for sync only.
            this.visitante_id_local = visitante_id_local;
            this.tipo_id = tipo_id;
            this.destino_tipo_id = destino_tipo_id;
            this.destino_morador_id = destino_morador_id;
            // Resident navigation resolves through destino_morador_id_local; destino_condominio_id
            // has no navigation at all.
            this.destino_morador_id_local = destino_morador_id_local;
            this.destino_unidade_id = destino_unidade_id;
            this.destino_condominio_id = destino_condominio_id;
            this.destino_area_id = destino_area_id;
            this.destino_nome = destino_nome;
            this.dt_ini = dt_ini;
            this.dt_fim = dt_fim;
            this.autorizado_por = autorizado_por;
            // finalizada is not nullable, unlike Visitante.ult_visita_finalizada, so every
            // destination is explicitly open or closed.
            this.finalizada = finalizada;
            this.pessoa_insert = pessoa_insert;
            this.pessoa_finalizacao = pessoa_finalizacao;
            this.dt_insert = dt_insert;
            this.dt_update = dt_update;
            this.sincronizado = sincronizado;
            this.reserva_id = reserva_id;
            this.condominio_origem = condominio_origem;
            this.liberacao_status = liberacao_status;
            this.liberacao_data = liberacao_data;
            this.liberacao_pessoa = liberacao_pessoa;
        }

        #endregion
    }
}
