/*
 * Holds two plain data classes beside an empty part of the NovoVisitante window: VisitanteForm
 * stores visitor form values, with nullable integers for choices that may be unset, and EventoForm
 * stores event display values and builds a two-line label from them.
 */
using MiveMex;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
using MiveMexLibrary;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Media;

namespace Integrador
{
    /// <summary>
    /// Lógica interna para NovoVisitante.xaml
    /// </summary>
    public partial class NovoVisitante : Window
    {
    }

    #region VisitanteForm
    // Modelo intermediário entre a tela e os repositórios
    public class VisitanteForm
    {
        public int? Destino { get; set; }     // Unidade/Apto selecionado
        public string Nome { get; set; }
        public string DocumentoTipo { get; set; }
        public string Documento { get; set; }
        public string DocumentoEstado { get; set; }
        public int? VisitanteTipo { get; set; }
        public string Anotacao { get; set; }
        public string Observacao { get; set; }
        public string AutorizadoPor { get; set; }
    }
    #endregion

    public class EventoForm
    {

        /// <summary>
        /// Gives an empty string when Data is null. Otherwise it gives Destino, a line break, then
        /// Data as day/month/year with a 24-hour clock, so Destino "101" shows above the time.
        /// </summary>
        public string DestinoHora => Data == null
                ? ""
                : Destino + "\n" + ((DateTime)Data).ToString("dd/MM/yyyy HH:mm");
        public string Destino { get; set; }
        public string AutPor { get; set; }
        /// <summary>
        /// A null Data blanks DestinoHora entirely, even when Destino has a value.
        /// </summary>
        public DateTime? Data { get; set; }
        public string Modulo { get; set; }
        public string Saida { get; set; }
    }
}
