using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.Entity.Spatial;
using MiveMex.DB.Persistence.Repositories;

namespace MiveMex.DB.Model
{
    /// <summary>
    /// [vdsVWVeiculoVeiculoMarca]
    ///
    /// Marcas de veículo
    /// </summary>
    public class VeiculoMarca
    {
        /// <summary>
        /// [vdsVWVeiculoVeiculoMarcaMarca]
        ///
        /// Chave primária
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int marca { get; set; }

        /// <summary>
        /// [vdsVWVeiculoVeiculoMarcaNome]
        /// [string]
        ///
        /// Nome
        /// </summary>
        public string nome { get; set; }

        /// <summary>
        /// [vdsVWVeiculoVeiculoMarcaNomeCA]
        /// [string]
        ///
        /// Nome Cliente Admin
        /// </summary>
        public string nome_ca { get; set; }

        /// <summary>
        /// [vdsVWVeiculoVeiculoMarcaTipo]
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
        /// Parameterless constructor required by Entity Framework to materialize rows.
        /// </summary>
        public VeiculoMarca() { }

        #region Construtor

        /// <summary>
        /// The key marca comes from outside, not from the database, so a duplicate value fails on
        /// insert.
        /// </summary>
        public VeiculoMarca(int marca, string nome, string nome_ca, int tipo_id)
        {
            this.marca = marca;
            this.nome = nome;
            this.nome_ca = nome_ca;

            // tipo_id is a non-nullable foreign key, so it must point to an existing VeiculoTipo
            // before saving.
            this.tipo_id = tipo_id;
        }

        #endregion
    }
}
