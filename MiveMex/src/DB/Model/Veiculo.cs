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
    /// [VdsVWVeiculo]
    /// 
    /// Veiculos
    /// </summary>
    public class Veiculo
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
        public int? veiculo { get; set; }

        /// <summary>
        /// ID do condomínio ao qual o veículo pertence
        /// </summary>
        public int condominio_id { get; set; }

        /// <summary>
        /// [vdsVWVeiculoVeiculoProprietario]
        /// 
        /// Proprietário
        /// </summary>
        public int? proprietario_morador_id { get; set; }

        /// <summary>
        /// chave estrangeira 'proprietario_morador_id' local primary key
        ///
        /// Proprietário
        /// </summary>
        [ForeignKey("proprietario_morador")]
        public int? proprietario_morador_id_local { get; set; }

        /// <summary>
        /// Relação da chave estrangeira 'proprietario_morador_id' com ObjetoLocal
        /// Local
        /// </summary>
        public virtual Morador proprietario_morador { get; set; }

        /// <summary>
        /// [vdsVWVeiculoVeiculoTipo]
        /// 
        /// Tipo
        /// </summary>
        [ForeignKey("tipo")]
        public int tipo_id { get; set; }

        /// <summary>
        /// Relação da chave estrangeira 'tipo_id' com ObjetoLocal
        /// Tipo
        /// </summary>
        public virtual VeiculoTipo tipo { get; set; }

        /// <summary>
        /// [vdsVWVeiculoVeiculoMarca]
        /// 
        /// Marca
        /// </summary>
        [ForeignKey("marca")]
        public int? marca_id { get; set; }

        /// <summary>
        /// Relação da chave estrangeira 'marca_id' com ObjetoLocal
        /// Marca
        /// </summary>
        public virtual VeiculoMarca marca { get; set; }

        /// <summary>
        /// [vdsVWVeiculoVeiculoModelo]
        /// 
        /// Modelo
        /// </summary>
        [ForeignKey("modelo")]
        public int? modelo_id { get; set; }

        /// <summary>
        /// Relação da chave estrangeira 'modelo_id' com VeiculoModelo
        /// Local
        /// </summary>
        public virtual VeiculoModelo modelo { get; set; }

        /// <summary>
        /// [vdsVWVeiculoVeiculoCor]
        /// 
        /// Cor
        /// </summary>
        [ForeignKey("cor")]
        public int? cor_id { get; set; }

        /// <summary>
        /// Relação da chave estrangeira 'cor_id' com VeiculoCor
        /// Local
        /// </summary>
        public virtual VeiculoCor cor { get; set; }

        /// <summary>
        /// [vdsVWVeiculoFoto]
        /// 
        /// Foto
        /// </summary>
        public string foto { get; set; }

        /// <summary>
        /// [vdsVWVeiculoPlaca]
        /// 
        /// Placa
        /// </summary>
        public string placa { get; set; }

        /// <summary>
        /// [vdsVWVeiculoAtivo]
        /// [1|0]
        ///
        /// Ativo
        /// </summary>
        public bool ativo { get; set; }

        /// <summary>
        /// [vdsVWVeiculoDataInsert]
        /// 
        /// Cadastro
        /// </summary>
        public DateTime dt_insert { get; set; }

        /// <summary>
        /// [vdsVWVeiculoDataUpdate]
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
        /// Origem onde o dado foi criado
        ///
        /// Origem
        /// </summary>
        public string origem { get; set; }

        /// <summary>
        /// Pessoa que fez o cadastro
        /// </summary>
        public int? pessoa_cadastro { get; set; }

        /// <summary>
        /// Parameterless constructor kept for Entity Framework, which materializes rows through it
        /// and then fills the properties.
        /// </summary>
        public Veiculo() { }

        #region Construtor

        /// <summary>
        /// Takes both the server key (veiculo) and the local owner key; id_local is left out
        /// because the local database generates it on insert.
        /// </summary>
        public Veiculo(int? veiculo, int condominio_id, int tipo_id, int? proprietario_morador_id, int? proprietario_morador_id_local, int? marca_id, int? modelo_id, int? cor_id, string foto, string placa, bool ativo, DateTime dt_insert, DateTime? dt_update, bool sincronizado, string origem, int? pessoa_cadastro)
        {
            this.veiculo = veiculo;
            this.condominio_id = condominio_id;
            this.tipo_id = tipo_id;
            this.proprietario_morador_id = proprietario_morador_id;
            // Only the local key drives the relationship to Morador; proprietario_morador_id is
            // stored but EF does not use it to resolve the owner.
            this.proprietario_morador_id_local = proprietario_morador_id_local;
            this.marca_id = marca_id;
            this.modelo_id = modelo_id;
            this.cor_id = cor_id;
            this.foto = foto;
            this.placa = placa;
            this.ativo = ativo;
            this.dt_insert = dt_insert;
            this.dt_update = dt_update;
            this.sincronizado = sincronizado;
            this.origem = origem;
            this.pessoa_cadastro = pessoa_cadastro;
        }

        #endregion

        /// <summary>
        /// Retorna identificador do veículo
        /// </summary>
        /// <returns>Ex.: HONDA - HRV - PRETO - ABC-1234</returns>
        public string GetIdentificador()
        {
            // Null-conditional access means an unloaded or missing marca, modelo or cor becomes an
            // empty segment, so the text keeps its separators, e.g. " - HRV - PRETO - ABC-1234"
            // when there is no brand.
            return this.marca?.nome + " - " + this.modelo?.nome + " - " + this.cor?.nome + " - " + this.placa;
        }
    }

    #region Configuração da entidade

    /// <summary>
    /// Fluent configuration for Veiculo; it must be registered with the model builder to take
    /// effect alongside the attributes.
    /// </summary>
    internal class VeiculoConfiguration : EntityTypeConfiguration<Veiculo>
    {
        public VeiculoConfiguration()
        {
            // Declares the owner as optional and maps it to the inverse collection
            // Morador.Veiculos through the local key, so a vehicle can exist without an owner.
            this.HasOptional(x => x.proprietario_morador).WithMany(x => x.Veiculos).HasForeignKey(x => x.proprietario_morador_id_local);
        }
    }

    #endregion
}
