/*
 * Holds one record as a set of independent auto-properties with no logic, validation or
 * cross-field rules, so any mix of values, nulls included, can be set in any order.
 */
namespace MiveMexLibrary.Model

{
    public class DispositivoBravas

    {

        public string NomeUsuario

        {

            get;set;

        }



        public string Documento

        {

            get; set;

        }

        public string IdUsuario

        {

            get; set;

        }



        public int Tipo

        {

            get;set;

        }

        public string Serial

        {

            get; set;

        }

        /// <summary>
        /// Nullable, so an unset value stays null rather than 0; Tipo, by contrast, reads 0 when
        /// never assigned.
        /// </summary>
        public int? DigitalId

        {

            get; set;

        }

        public string DigitalTemplate { get; set; }

        public string Senha

        {

            get; set;

        }

        public string Grupo

        {

            get;set;

        }

        public string Saidas

        {

            get; set;

        }

        public string Foto

        {

            get; set;

        }

        public string UnidadeNome

        {

            get;set;

        }

        public string UnidadeId

        {

            get; set;

        }

        public string BlocoNome

        {

            get;set;

        }

    }

}
