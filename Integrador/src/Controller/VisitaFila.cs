/*
 * Plain data holder for one queued visit: destination and visitor local ids, name, photo, visit
 * date, status code and name, destination, finished flag and release date.
 */
using Integrador.Model;
using MiveMex.Enumeration;
using System;

namespace Integrador.Controller
{

    public class VisitaFila
    {
        public int VisitanteDestinoIdLocal { get; set; }
        public int VisitanteIdLocal { get; set; }
        public string Nome { get; set; }
        public DateTime? Data { get; set; }
        public string Foto { get; set; }
        public int Status { get; set; }

        public bool Finalizada { get; set; }
        public string StatusNome { get; set; }
        public string Destino { get; set; }

        public DateTime? LiberacaoData { get; set; }

    }
}
