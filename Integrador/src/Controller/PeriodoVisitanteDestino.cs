/*
 * Plain data holder for a set of visitor destinations: earliest start date, latest end date if
 * any, count of open destinations, and whether one lacks an end date.
 */
using Integrador.Model;
using MiveMex.Enumeration;
using MiveMex.Support;
using Npgsql;
using NpgsqlTypes;
using System;

namespace Integrador.Controller
{
    public class PeriodoVisitanteDestino
    {
        public DateTime DtInicioMaisAntiga { get; set; }
        public DateTime? DtFimMaisLonga { get; set; }

        public int QuantidadeDestinosAbertos { get; set; }

        public bool PossuiDestinoSemDataFim { get; set; }

    }
}
