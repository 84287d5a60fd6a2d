using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.Entity.Spatial;
using MiveMex.DB.Persistence.Repositories;

namespace MiveMex.DB.Model
{
    /// <summary>
    /// [VdsVWVeiculoVeiculoModelo]
    /// 
    /// Veiculos modelos
    /// </summary>
    public class VeiculoModelo
    {
        /// <summary>
        /// [vdsVWVeiculoVeiculoModeloModelo]
        ///
        /// Chave primária
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int modelo { get; set; }

        /// <summary>
        /// [vdsVWVeiculoVeiculoModeloMarca]
        /// 
        /// Marca (chave estrangeira 'marca_id')
        /// </summary>
        [ForeignKey("marca")]
        public int? marca_id { get; set; }

        /// <summary>
        /// Relação da chave estrangeira 'marca_id' com VeiculoMarca
        /// Objeto Local
        /// </summary>
        public virtual VeiculoMarca marca { get; set; }

        /// <summary>
        /// [vdsVWVeiculoVeiculoModeloNome]
        /// [string]
        /// 
        /// Nome
        /// </summary>
        public string nome { get; set; }

        /// <summary>
        /// [vdsVWVeiculoVeiculoModeloVeiculoTipo]
        ///
        /// Tipo do Veículo (chave estrangeira 'veiculoTipo_id')
        /// </summary>
        [ForeignKey("veiculoTipo")]
        public int? veiculoTipo_id { get; set; }

        /// <summary>
        /// Relação da chave estrangeira 'veiculoTipo_id' com VeiculoTipo
        /// Objeto Local
        /// </summary>
        public virtual VeiculoTipo veiculoTipo { get; set; }

        /// <summary>
        /// Parameterless constructor required by Entity Framework to materialize rows.
        /// </summary>
        public VeiculoModelo() { }

        #region Construtor

        /// <summary>
        /// The key modelo is supplied by the caller; marca_id and veiculoTipo_id may be null, which
        /// leaves the model without a brand or type.
        /// </summary>
        public VeiculoModelo(int modelo, int? marca_id, string nome, int? veiculoTipo_id)
        {
            this.modelo = modelo;
            this.marca_id = marca_id;
            this.nome = nome;
            this.veiculoTipo_id = veiculoTipo_id;
        }

        #endregion
    }
}
