/*
 * Defines ResponsePessoa, which wraps a numeroRegistro value and a list of Pessoa rows, and the
 * Pessoa record. Pessoa has identity, contact, login and exclusion fields. Pessoa mixes required
 * values (pessoa, unidade, ativo, oculto) with nullable ones, and its dates are nullable.
 */
using System;
using System.Collections.Generic;

namespace Integrador.Sincronismo.Models
{
    public class ResponsePessoa
    {
        public int numeroRegistro { get; set; } //Número de registro retornado

        public List<Pessoa> listaPessoa { get; set; }

        /// <summary>
        /// Stores both arguments as given. The list is kept by reference, so later changes to the
        /// caller's list are visible here.
        /// </summary>
        public ResponsePessoa(int numeroRegistro, List<Pessoa> listaPessoa)
        {
            this.numeroRegistro = numeroRegistro;
            this.listaPessoa = listaPessoa;
        }

        /// <summary>
        /// Leaves numeroRegistro at 0 and listaPessoa null until set.
        /// </summary>
        public ResponsePessoa()
        {
        }
    }

    public class Pessoa
    {
        public int pessoa { get; set; }
        public int? cond { get; set; }
        public int? nivel { get; set; }
        /// <summary>
        /// unidade is a plain int that reads 0 when unset, while cond is nullable.
        /// </summary>
        public int unidade { get; set; }
        public string nome { get; set; }
        public string foto { get; set; }
        /// <summary>
        /// ativo and oculto are plain bool, so an unset value is false rather than null.
        /// </summary>
        public bool ativo { get; set; }
        public string rg { get; set; }
        public string rg_emissor { get; set; }
        public string telefone1 { get; set; }
        public string telefone2 { get; set; }
        public string email { get; set; }
        public int? tipo { get; set; }
        /// <summary>
        /// Nullable, so an unknown birth date stays null instead of DateTime.MinValue.
        /// </summary>
        public DateTime? dt_nascimento { get; set; }
        public bool? atestado_saude { get; set; }
        /// <summary>
        /// usuario and senha are plain strings with no checks on them in this class.
        /// </summary>
        public string usuario { get; set; }
        public string senha { get; set; }
        public bool oculto { get; set; }
        public string cpf { get; set; }
        public string matricula { get; set; }
        public string sexo { get; set; }
        public string observacao { get; set; }
        /// <summary>
        /// pessoa_insercao, pessoa_exclusao and dt_exclusao are each nullable, and nothing here
        /// requires them to be set together.
        /// </summary>
        public int? pessoa_insercao { get; set; }
        public int? pessoa_exclusao { get; set; }
        public DateTime? dt_exclusao { get; set; }
    }
}
