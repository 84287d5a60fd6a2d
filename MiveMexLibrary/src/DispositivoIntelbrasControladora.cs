/*
 * Holds one record as plain auto-properties; the using directive serves the DateTime type of the
 * two nullable date members.
 */
using System;






namespace MiveMexLibrary.Model

{
    public class DispositivoIntelbrasControladora

    {

        public string cartao

        {

            get;set;

        }

        public string pin

        {

            get; set;

        }

        public string senha

        {

            get; set;

        }

        public string grupo

        {

            get; set;

        }

        /// <summary>
        /// Null when unset; a null here beside a set dtFim, or the reverse, is not rejected.
        /// </summary>
        public DateTime? dtIni

        {

            get; set;

        }

        public DateTime? dtFim

        {

            get; set;

        }

        public string superAuthorize

        {

            get;set;

        }

    }

}
