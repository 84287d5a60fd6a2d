/*
 * Defines two response wrappers, ResponseVeiculo and ResponseVeiculoModelo, each holding a
 * numeroRegistro value plus a list. It also defines the Veiculo, VeiculoCor, VeiculoMarca and
 * VeiculoModelo records. Veiculo refers to marca, modelo and cor through nullable int ids, which
 * share names with the keys VeiculoMarca.marca, VeiculoModelo.modelo and VeiculoCor.cor.
 * VeiculoModelo also carries a marca of its own.
 */
using System;
using System.Collections.Generic;

namespace Integrador.Sincronismo.Models
{
    public class ResponseVeiculo
    {
        public int numeroRegistro { get; set; } //Número de registro retornado
        public List<Veiculo> listaVeiculo { get; set; }

        /// <summary>
        /// Stores both arguments as given, keeping the list by reference.
        /// </summary>
        public ResponseVeiculo(int numeroRegistro, List<Veiculo> listaVeiculo)
        {
            this.numeroRegistro = numeroRegistro;
            this.listaVeiculo = listaVeiculo;
        }

        /// <summary>
        /// Leaves numeroRegistro at 0 and listaVeiculo null.
        /// </summary>
        public ResponseVeiculo()
        {
        }
    }
    public class Veiculo
    {
        public int veiculo { get; set; }
        public int? cond { get; set; }
        public int? unidade { get; set; }
        public int? proprietario { get; set; }
        /// <summary>
        /// tipo is a plain int and reads 0 when unset, while the marca, modelo and cor links below
        /// are nullable.
        /// </summary>
        public int tipo { get; set; }
        public int? marca { get; set; }
        public int? modelo { get; set; }
        public int? cor { get; set; }
        public string foto { get; set; }
        public string placa { get; set; }
        /// <summary>
        /// ativo is a plain bool, so an unset value is false.
        /// </summary>
        public bool ativo { get; set; }
        public int? pessoa_insercao { get; set; }
        public int? pessoa_exclusao { get; set; }
        /// <summary>
        /// Nullable, and nothing ties it to pessoa_exclusao being set.
        /// </summary>
        public DateTime? dt_exclusao { get; set; }
    }

    public class VeiculoCor
    {
        public int cor { get; set; }
        public string nome { get; set; }
        public string nome_ca { get; set; }
    }

    public class VeiculoMarca
    {
        public int marca { get; set; }
        public string nome { get; set; }
        public string nome_ca { get; set; }
        /// <summary>
        /// A plain int here, while VeiculoModelo.tipo is int?, so copying from VeiculoModelo needs
        /// a null check.
        /// </summary>
        public int tipo { get; set; }
    }

    public class ResponseVeiculoModelo
    {
        public int numeroRegistro { get; set; } //Número de registro retornado
        public List<VeiculoModelo> listaVeiculoModelo { get; set; }

        /// <summary>
        /// Stores both arguments as given, keeping the list by reference.
        /// </summary>
        public ResponseVeiculoModelo(int numeroRegistro, List<VeiculoModelo> listaVeiculoModelo)
        {
            this.numeroRegistro = numeroRegistro;
            this.listaVeiculoModelo = listaVeiculoModelo;
        }

        /// <summary>
        /// Leaves numeroRegistro at 0 and listaVeiculoModelo null.
        /// </summary>
        public ResponseVeiculoModelo()
        {
        }
    }
    public class VeiculoModelo
    {
        public int modelo { get; set; }
        public string nome { get; set; }
        public int? tipo { get; set; }
        /// <summary>
        /// Defaults to 0 rather than null, so a new VeiculoModelo reads marca 0 until set. A null
        /// value is still possible if assigned.
        /// </summary>
        public int? marca { get; set; } = 0;
    }
}
