/*
 * Maps vehicle types for Entity Framework, keyed by tipo, whose value the application supplies
 * because DatabaseGenerated None turns off generation; Veiculo, VeiculoMarca and VeiculoModelo
 * reference it by foreign key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.Data.Entity.Spatial;
using MiveMex.DB.Persistence.Repositories;

namespace MiveMex.DB.Model
{
    /// <summary>
    /// [vdsVWVeiculoVeiculoTipo]
    /// 
    /// Tipos de Veículos
    /// </summary>
    public class VeiculoTipo
    {
        /// <summary>
        /// [vdsVWVeiculoVeiculoTipoTipo]
        ///
        /// Chave primária
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public int tipo { get; set; }

        /// <summary>
        /// [vdsVWVeiculoVeiculoTipoNome]
        /// [string]
        /// 
        /// Nome
        /// </summary>
        public string nome { get; set; }

        /// <summary>
        /// Entity Framework uses this parameterless constructor to materialize rows.
        /// </summary>
        public VeiculoTipo() { }

        #region Construtor

        /// <summary>
        /// The caller must pass a tipo not already used by another type, since the key is not
        /// generated.
        /// </summary>
        public VeiculoTipo(int tipo, string nome)
        {
            this.tipo = tipo;
            this.nome = nome;
        }

        #endregion
    }
}
