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
    /// [vdsVWZonaTempo]
    /// 
    /// Zonas de Tempo
    /// </summary>
    public class ZonaTempo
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
        public int? zona_tempo { get; set; }

        /// <summary>
        /// ID do condomínio ao qual a zona de tempo pertence
        /// </summary>
        public int condominio_id { get; set; }

        /// <summary>
        /// [vdsVWZonaTempoZonaTempoGrupo]
        /// 
        /// Grupo
        /// </summary>
        [ForeignKey("grupo")]
        public int? grupo_id { get; set; }

        /// <summary>
        /// Relação da chave estrangeira 'grupo_id' com ObjetoLocal
        /// Local
        /// </summary>
        public virtual Grupo grupo { get; set; }

        /// <summary>
        /// Chave estrangeira do cadastro na pessoa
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
        /// Chave estrangeira do cadastro do visitante/mporador/receptor/foto e documento
        /// </summary>
        public int? autorizacao_acesso_id { get; set; }

        /// <summary>
        /// Chave estrangeira do autorizacao acesso primary key local
        /// </summary>
        [ForeignKey("autorizacao_acesso")]
        public int? autorizacao_acesso_id_local { get; set; }

        /// <summary>
        /// Relação das chaves estrangeiras 'autorizacao_acesso_id', 'visitante_access_level_id' com ObjetoLocal
        /// Local
        /// </summary>
        public virtual AutorizacaoAcesso autorizacao_acesso { get; set; }

        /// <summary>
        /// Chave estrangeira do cadastro do morador que criou a 'zona de tempo' privativa
        /// </summary>
        public int? morador_id { get; set; }

        /// <summary>
        /// Chave estrangeira do morador primary key local
        /// </summary>
        [ForeignKey("morador")]
        public int? morador_id_local { get; set; }

        /// <summary>
        /// Relação da chave estrangeira 'morador_id_local' com MoradorVDS
        /// Local
        /// </summary>
        public virtual Morador morador { get; set; }

        /// <summary>
        /// [vdsVWZonaTempoZonaTempoReceptorSaida]
        /// 
        /// Receptor Saída
        /// </summary>
        [ForeignKey("receptor_saida")]
        public int? receptor_saida_id { get; set; }

        /// <summary>
        /// Relação da chave estrangeira 'receptor_saida_id' com ObjetoLocal
        /// Local
        /// </summary>
        public virtual ReceptorSaida receptor_saida { get; set; }

        /// <summary>
        /// [vdsVWZonaTempoZonaTempoInicio]
        ///        
        /// Início
        /// </summary>
        public TimeSpan inicio { get; set; }

        /// <summary>
        /// [vdsVWZonaTempoZonaTempoFim]
        /// 
        /// Fim
        /// </summary>
        public TimeSpan fim { get; set; }

        /// <summary>
        /// [vdsVWZonaTempoDomingo]
        ///
        /// Domingo
        /// </summary>
        public bool domingo { get; set; }

        /// <summary>
        /// [vdsVWZonaTempoSegunda]
        ///
        /// Segunda
        /// </summary>
        public bool segunda { get; set; }

        /// <summary>
        /// [vdsVWZonaTempoTerca]
        ///
        /// Terça
        /// </summary>
        public bool terca { get; set; }

        /// <summary>
        /// [vdsVWZonaTempoQuarta]
        ///
        /// Quarta
        /// </summary>
        public bool quarta { get; set; }

        /// <summary>
        /// [vdsVWZonaTempoQuinta]
        ///
        /// Quinta
        /// </summary>
        public bool quinta { get; set; }

        /// <summary>
        /// [vdsVWZonaTempoSexta]
        ///
        /// Sexta
        /// </summary>
        public bool sexta { get; set; }

        /// <summary>
        /// [vdsVWZonaTempoSabado]
        ///
        /// Sábado
        /// </summary>
        public bool sabado { get; set; }

        /// <summary>
        /// [vdsVWZonaTempoFeriado]
        ///
        /// Feriado
        /// </summary>
        public bool feriado { get; set; }

        /// <summary>
        /// [vdsVWZonaTempoAtivo]
        /// [1|0]
        ///
        /// Ativo
        /// </summary>
        public bool ativo { get; set; }

        /// <summary>
        /// [vdsVWZonaTempoPessoa]
        ///
        /// Pessoa
        /// </summary>
        public int? pessoa { get; set; }

        /// <summary>
        /// [vdsVWZonaTempoDataInsert]
        /// 
        /// Cadastro
        /// </summary>
        public DateTime dt_insert { get; set; }

        /// <summary>
        /// [vdsVWZonaTempoDataUpdate]
        /// 
        /// Alteração
        /// </summary>
        public DateTime? dt_update { get; set; }

        /// <summary>
        /// Data início do vinculo
        /// </summary>
        public DateTime? dt_ini { get; set; }

        /// <summary>
        /// Data fim do vinculo
        /// </summary>
        public DateTime? dt_fim { get; set; }

        /// <summary>
        /// Sincronizado com o milatia
        /// true|false
        ///
        /// Sincronizado
        /// </summary>
        public bool sincronizado { get; set; }

        #region Construtor

        /// <summary>
        /// Parameterless constructor required by Entity Framework to materialize rows.
        /// </summary>
        public ZonaTempo() { }

        /// <summary>
        /// The parameter order differs from the property order; visitante_id_local comes before
        /// visitante_id, and the autorizacao pair follows the same pattern. Positional callers must
        /// match this order.
        /// </summary>
        public ZonaTempo(int? zona_tempo, int condominio_id, int? grupo_id, int? visitante_id_local, int? visitante_id, int? autorizacao_acesso_id_local, int? autorizacao_acesso_id, int? receptor_saida_id, TimeSpan inicio, TimeSpan fim, bool domingo, bool segunda, bool terca, bool quarta, bool quinta, bool sexta, bool sabado, bool feriado, bool ativo, int? pessoa, DateTime dt_insert, DateTime? dt_update, bool sincronizado, DateTime? dt_ini, DateTime? dt_fim, int? morador_id, int? morador_id_local)
        {
            this.zona_tempo = zona_tempo;
            this.condominio_id = condominio_id;
            this.grupo_id = grupo_id;
            this.visitante_id_local = visitante_id_local;
            this.visitante_id = visitante_id;
            this.autorizacao_acesso_id_local = autorizacao_acesso_id_local;
            this.autorizacao_acesso_id = autorizacao_acesso_id;
            this.receptor_saida_id = receptor_saida_id;
            // inicio and fim are times of day with no date. A window is also bounded by
            // dt_ini/dt_fim when those are set.
            this.inicio = inicio;
            this.fim = fim;
            this.domingo = domingo;
            this.segunda = segunda;
            this.terca = terca;
            this.quarta = quarta;
            this.quinta = quinta;
            this.sexta = sexta;
            this.sabado = sabado;
            // feriado is a flag separate from the seven weekday flags.
            this.feriado = feriado;
            this.ativo = ativo;
            this.pessoa = pessoa;
            this.dt_insert = dt_insert;
            this.dt_update = dt_update;
            this.sincronizado = sincronizado;
            this.dt_ini = dt_ini;
            this.dt_fim = dt_fim;
            this.morador_id = morador_id;
            this.morador_id_local = morador_id_local;
        }

        #endregion
    }
}
