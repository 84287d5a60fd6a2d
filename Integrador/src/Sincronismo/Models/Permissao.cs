/*
 * One permission row. It holds a Nivel and a Funcao, each by id and name, plus a string Chave and
 * the Consultar, Inserir, Alterar and Deletar flags. It also has a nullable VerDetalhe flag and
 * two nullable timestamps.
 */
using System;

namespace Integrador.Sincronismo.Models
{
    public class Permissao
    {

        public int Nivel
        {
            get;
            set;
        }

        public string NivelNome
        {
            get;
            set;
        } 

        public int Funcao
        {
            get;
            set;
        }

        public string FuncaoNome
        {
            get;
            set;
        }

        public string Chave
        {
            get;
            set;
        }

        public bool Consultar
        {
            get;
            set;
        }

        public bool Inserir
        {
            get;
            set;
        }

        public bool Alterar
        {
            get;
            set;
        }

        public bool Deletar
        {
            get;
            set;
        }

        /// <summary>
        /// VerDetalhe is the only nullable flag, so readers must handle null separately from false;
        /// the four flags above default to false.
        /// </summary>
        public bool? VerDetalhe
        {
            get;
            set;
        }


        public DateTime? DtHora { get; set; }
        public DateTime? DtUpdate { get; set; }

    }
}
