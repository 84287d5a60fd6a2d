/*
 * Supports the visitor registration screen: it fills a destination search combo, works out when a
 * visit's validity ends from the visitor type's validity text and time zones, explains the type's
 * rules in a popup, and checks guest limits of common areas. Saving goes through
 * SalvarRegistroVisitante for the visitor record, authorization link and photo. RegistrarAcesso
 * then saves the credential with SalvarDispositivo and opens an occurrence. RegistrarSaida
 * reverses a visit by closing occurrences, freeing the parking spot and expiring the credential.
 * ValidarReserva resolves area, reservation and unit before calling ValidarLimiteArea. Each method
 * opens its own IntegradorDbContext, and the current condominium, logged operator and feature
 * switches come from GlobalVariables.
 */
using Integrador.Connectivity.SignalR.Client;
using Integrador.Controller;
using Integrador.Model.Modulo;
using Integrador.Utility;
using Integrador.Utility.Extension;
using Integrador.Utility.IntegradorException;
using Integrador.View.Control;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
using MiveMex.DB.Utility;
using MiveMex.Enumeration;
using MiveMex.Support;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Threading;
using Dispositivo = MiveMex.DB.Model.Dispositivo;
using DispositivoUtil = Integrador.Utility.Dispositivo;

namespace Integrador.View
{
    public static partial class VisitanteHelper
    {
        /// <summary>
        /// Kinds of destination a visitor can be sent to. GerarVisitanteDestino stores the numeric
        /// value in destino_tipo_id, so the explicit numbers 0 to 3 are persisted and must keep
        /// their meaning if members are added or reordered.
        /// </summary>
        public enum BuscaTipo
        {
            MORADOR = 0,
            UNIDADE = 1,
            AREA = 2,
            CONDOMINIO = 3
        }

        /// <summary>
        /// One entry of the destination search list, bound to the combo through Id and Nome. Id
        /// points to a different table depending on Tipo, as GerarVisitanteDestino maps it. Unidade
        /// is separate from Id: SalvarRegistroVisitante records Unidade as the visitor's last unit,
        /// while ValidarReserva uses Id itself when Tipo is UNIDADE.
        /// </summary>
        public class BuscaDestinoItem
        {
            public int Id { get; set; }
            public string Nome { get; set; }
            public BuscaTipo Tipo { get; set; }
            public int? Unidade { get; set; }
            public UnidadeStatus? UnidadeStatus { get; set; }
            public string PessoaNome { get; set; }
            public string UnidadeNome { get; set; }
            public string BlocoNome { get; set; }
            public string AreaNome { get; set; }
            public string CondominioNome { get; set; }
            public bool Interfonar { get; set; }
            public int? ModoLiberacao { get; set; }
        }

        /// <summary>
        /// Row shape for guests already authorized into a common area, as returned by
        /// GetConvidadosDentroDaArea. ValidarLimiteArea counts these rows by dt_inicio for day,
        /// month and year, and by dt_inicio or dt_fim for the week, so rows without dates drop out
        /// of those counts.
        /// </summary>
        public class ConvidadoArea
        {
            public int id_local { get; set; }
            public int? visitante_destino_id_local { get; set; }
            public string nome { get; set; }
            public string autorizado_por { get; set; }
            public string bloco_unidade_autorizado_por { get; set; }
            public DateTime? dt_inicio { get; set; }
            public DateTime? dt_fim { get; set; }
            public string tipo_autorizado { get; set; }
            public string documento { get; set; }
            public string documento_tipo { get; set; }
        }

        /// <summary>
        /// Fingerprint capture passed into RegistrarAcesso and SalvarDispositivo. In this file only
        /// BiometriaFabricante is read: it selects how a biometric credential's serial and card
        /// number are built. The object must be non-null when a type 5 credential is saved with
        /// edicaoBiometria true.
        /// </summary>
        public class BiometriaCadastro
        {
            public byte[] Fingerprint1 { get; set; }
            public int? Qualidade1 { get; set; }
            public byte[] Fingerprint2 { get; set; }
            public int? Qualidade2 { get; set; }
            public int? FingerprintId { get; set; }
            public EquipamentoFabricante BiometriaFabricante { get; set; }
        }

        /// <summary>
        /// Message plus error flag for the visitor form; the setters are internal, so only code in
        /// this assembly can fill it.
        /// </summary>
        public class MensagemFormularioVisitante
        {
            public string Mensagem { get; internal set; }
            public bool erro { get; internal set; }
        }

        /// <summary>
        /// Método para buscar os destinos disponíveis para uma ocorrencia
        /// </summary>
        /// <param name="cb">Combobox visual</param>
        /// <param name="IsLoaded">Se o objeto visual ja foi inicializado</param>
        /// <param name="listaBuscaDestino">Lista buscada</param>
        /// <param name="condominioId">Identificador do condominio</param>
        /// <param name="buscaAreas">Buscar somente areas e condominios</param>
        public static void BuscarDestinoDaOcorrencia(
            ref ComboBoxBusca cb,
            bool IsLoaded,
            ref List<BuscaDestinoItem> listaBuscaDestino,
            int? condominioId,
            bool buscaAreas = false)
        {
            // The text the operator has typed so far in the combo is the search term for
            // BuscarDestino.
            var combobox = cb;

            using (var dbContext = new IntegradorDbContext())
            {
                listaBuscaDestino = new List<BuscaDestinoItem>();
                // The list is rebuilt on every call with the combo's current text as the filter,
                // and it replaces the caller's list through the ref parameter; the empty list
                // created just before is discarded.
                listaBuscaDestino = BuscarDestino(condominioId, combobox.Text, buscaAreas);

                // Binds the selected value to Id and the display to Nome, matching
                // BuscaDestinoItem's properties by name, so renaming either property breaks the
                // binding at runtime rather than at compile time.
                combobox.SelectedValuePath = "Id";
                combobox.DisplayMemberPath = "Nome";
                combobox.ItemsSource = listaBuscaDestino;
                // The drop-down opens only once the control is loaded, so filling the list during
                // initialization does not pop it open.
                combobox.IsDropDownOpen = IsLoaded;

                // PART_EditableTextBox is the text box inside an editable ComboBox template.
                // Select(length, 0) puts the caret after the typed text with nothing selected, so
                // the next keystroke adds to the search text instead of replacing a selection.
                var textBox = (TextBox)combobox.Template.FindName("PART_EditableTextBox", combobox);
                if (textBox != null)
                {
                    textBox.Select(textBox.Text.Length, 0);
                }

                cb = combobox;
            }
        }

        /// <summary>
        /// Método para definir a validade de acordo com o tipo de visitante.
        /// </summary>
        /// <param name="styleDtValidade">Estilo para aplicar quando o tempo de validade for fixo</param>
        /// <param name="dtValidade">Componente de data e hora</param>
        /// <param name="tipoVisitante">Tipo de visitante</param>
        /// <param name="dtInicio">Data e hora de inpicio de validação</param>
        public static void DefinirValidade(
            Style styleDtValidade,
            ref DateTimePicker dtValidade,
            VisitanteTipo tipoVisitante,
            DateTime? dtInicio = null)
        {
            // Works out the end of validity from the visitor type, using now when no start is
            // given, and applies the result and flags to the picker.
            var (dt, validadeFixa, liberarCalendario, apenasDT) = DefinirValidade(tipoVisitante, dtInicio ?? DateTime.Now);

            // When the type's validity ends with the day (the B or F suffix sets apenasDT), any
            // computed end after today's midnight is replaced by 23:59:59 today. For example, a
            // computed end of tomorrow 18:00 shows as today 23:59:59. The comparison uses
            // DateTime.Now, not the supplied start.
            if (dt > DateTime.Now.Date && apenasDT)
            {
                dtValidade.SelectedDate = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
            }
            else
            {
                dtValidade.SelectedDate = dt;
            }

            // A fixed validity is shown with the given style and locks the calendar button;
            // otherwise the style is cleared and the button enabled.
            if (validadeFixa)
            {
                dtValidade.DateDisplay.Style = styleDtValidade;
                dtValidade.PopUpCalendarButton.IsEnabled = false;
            }
            else
            {
                dtValidade.DateDisplay.Style = null;
                dtValidade.PopUpCalendarButton.IsEnabled = true;

                // With the B suffix the calendar cannot go past the computed end, which is dt and
                // not the possibly clipped picker value; otherwise no upper bound is set.
                if (liberarCalendario)
                {
                    dtValidade.DisplayDateEnd = dt;
                }
                else
                {
                    dtValidade.DisplayDateEnd = null;
                }
            }
        }

        /// <summary>
        /// Método para definir a validade de acordo com o tipo de visitante.
        /// </summary>
        /// <param name="tipoVisitante">Tipo de visitante</param>
        /// <param name="dtInicio">Data e hora de inpicio de validação</param>
        public static (DateTime ValidadeFim, bool validadeFixa, bool liberarCalendario, bool ApenasDT) DefinirValidade(
            VisitanteTipo tipoVisitante,
            DateTime dtInicio = default(DateTime))
        {
            // Returns the end of validity plus three flags. The visitor type's validity text
            // drives it: a B or F suffix marks an end-of-day rule, 'd+hh:mm' or 'd+m' gives days
            // plus a time or minutes, and a plain number gives minutes. Active time zones of the
            // type's group, when present, take priority and fix the clock time of the end.
            DateTime? dt = null;
            var validadeFixa = false;
            var apenasDT = false;
            var liberarCalendario = false;
            // default(DateTime) is read as "no start given" and replaced by now.
            if (dtInicio == default(DateTime))
            {
                dtInicio = DateTime.Now;
            }

            using (var dbContext = new IntegradorDbContext())
            {
                string validade = "";
                List<ZonaTempo> zonasTempoGrupo = null;
                if (tipoVisitante != null)
                {
                    // The group row is found by the type's grupo value, and only its active zones
                    // are used. If no group row exists, no zones apply even when the type names a
                    // group.
                    var grupoDB = dbContext.Grupo.FirstOrDefault(x => x.grupo == tipoVisitante.grupo);

                    if (grupoDB != null)
                    {
                        zonasTempoGrupo = dbContext.ZonaTempo
                            .Where(x => x.grupo_id == grupoDB.grupo &&
                                x.ativo).ToList();
                    }

                    validade = tipoVisitante.validade;
                }

                if (!string.IsNullOrWhiteSpace(validade))
                {
                    // B is tested before F, so text holding both is treated as B and its F is left
                    // in place. Every B or F found is replaced and the rest trimmed, so '1+23:59B'
                    // becomes '1+23:59'. B also bounds the calendar in the picker overload; F does
                    // not.
                    if (validade.ToUpper().Contains("B")) //Validade informada termina no final do dia de acesso
                    {
                        validade = validade.ToUpper().Replace('B', ' ').Trim();
                        validadeFixa = false;
                        apenasDT = true;
                        liberarCalendario = true;
                    }
                    else if (validade.ToUpper().Contains("F")) //Validade informada termina no final do dia de acesso
                    {
                        validade = validade.ToUpper().Replace('F', ' ').Trim();
                        validadeFixa = false;
                        apenasDT = true;
                        liberarCalendario = false;
                    }
                    else
                    {
                        // Without a suffix all three flags stay false, and the remaining text is
                        // read as a duration below.
                        validadeFixa = false;
                        apenasDT = false;
                        liberarCalendario = false;
                    }
                }

                // Zones take priority over the duration. ValidarZonaTempo returns the start
                // weekday's zone with the latest end, and its end time becomes the clock time of
                // the validity.
                if (zonasTempoGrupo != null && zonasTempoGrupo.Any())
                {
                    var ztVal = ValidarZonaTempo(zonasTempoGrupo, dtInicio);

                    if (ztVal != null)
                    {
                        if (string.IsNullOrEmpty(validade))
                        {
                            // Without validity text the end is the zone's end on the start date.
                            // Example: a zone ending 18:00 and a Tuesday 09:00 start give Tuesday
                            // 18:00.
                            dt = dtInicio.Date.AddHours(ztVal.fim.Hours)
                                .AddMinutes(ztVal.fim.Minutes)
                                .AddSeconds(ztVal.fim.Seconds);
                        }
                        else //truncar a validade
                        {
                            // Only the day count before '+' is used here; the zone's end replaces
                            // any time in the text. Without '+' the array holds nulls, TryParse on
                            // null gives 0, and the end falls on the start date. Example:
                            // '2+10:00' with a zone ending 17:30 and a Monday start gives
                            // Wednesday 17:30.
                            var validadeArr = new string[2];
                            if (validade.Contains('+'))
                            {
                                validadeArr = validade.Split('+');
                            }
                            int.TryParse(validadeArr[0], out int dias);

                            dt = dtInicio.Date
                                .AddDays(dias)
                                .AddHours(ztVal.fim.Hours)
                                .AddMinutes(ztVal.fim.Minutes)
                                .AddSeconds(ztVal.fim.Seconds);
                        }
                    }
                    else
                    {
                        // No zone covers the start's weekday, so the end becomes 23:59 of the day
                        // before the start, which is already past for any start after midnight.
                        dt = dtInicio.Date
                                .AddMinutes(-1);
                    }
                }
                else if (!string.IsNullOrEmpty(validade))
                {
                    // Without active zones the text itself is the duration. With '+' the part
                    // after it is read below; without '+' the whole text is minutes.
                    var validadeArr = new string[2];
                    if (validade.Contains('+'))
                    {
                        validadeArr = validade.Split('+');
                    }
                    else
                    {
                        int.TryParse(validade, out int minutos);
                        if (minutos != 0)
                        {
                            dt = dtInicio.AddMinutes(minutos);
                        }

                        // A plain number is read as minutes from the start. For example "90" with
                        // a 14:00 start gives 15:30. A value of zero or one that does not parse as a
                        // whole number ends at 23:59:59 of the start date.
                        return (dt ?? dtInicio.Date.AddDays(1).AddSeconds(-1), validadeFixa, liberarCalendario, apenasDT);
                    }

                    // The part after '+' is tried first as whole minutes, and then the day count
                    // is ignored: '1+30' gives the start plus 30 minutes. Text such as '02:00'
                    // does not parse, so the else branch adds days, hours and minutes to the start
                    // time itself, not to midnight: '1+02:00' from a 14:00 start gives 16:00 the
                    // next day.
                    int.TryParse(validadeArr[1].ToString(), out int minutos2);
                    if (minutos2 != 0)
                    {
                        dt = dtInicio.AddMinutes(minutos2);
                    }
                    else
                    {
                        int.TryParse(validadeArr[0], out int dias);
                        var time = validadeArr[1].Split(':');
                        dt = dtInicio.AddDays(dias)
                            .AddHours(int.Parse(time[0]))
                            .AddMinutes(int.Parse(time[1]));
                    }
                }
                else
                {
                    // Without zones or validity text, dt is still null here, so the end is
                    // 23:59:59 of the start date; a 10:15 start ends at 23:59:59 the same day.
                    if (dt != null && dt != dtInicio.Date.AddDays(1).AddSeconds(-1))
                    {
                        dt = dtInicio.Date.AddDays(1).AddSeconds(-1);
                    }
                    else if (dt == null)
                    {
                        dt = dtInicio.Date.AddDays(1).AddSeconds(-1);
                    }
                }
            }

            // Every branch above assigns dt or returns early, so Value is set on each path that
            // reaches this line.
            return (dt.Value, validadeFixa, liberarCalendario, apenasDT);
        }

        /// <summary>
        /// Gera uma mensagem informativa de acordo com o tipo de visitante
        /// </summary>
        /// <param name="tbInfoTipo">Componrnte textbox que mostrar mensagem</param>
        /// <param name="infoIcon">Componente icone em formato de ? para mostrar mensagem</param>
        /// <param name="tipoVisitante">Tipo de visitante</param>
        public static void GerarMsgVisitanteTipo(
            int tipoVisitante,
            RichTextBox tbInfoTipo,
            TextBlock infoIcon,
            Popup poupup,
            DispatcherTimer timer,
            int tempoDeVisualizacao = 5)
        {
            // Local aliases for the popup and timer. Type 0 returns before any database or UI
            // work.
            var popup = poupup;
            var dt = timer;

            if (tipoVisitante == 0)
            {
                return;
            }

            using (var dbContext = new IntegradorDbContext())
            {
                var paragrafo = new Paragraph();
                // The type is looked up only in the current condominium; an unknown type leaves
                // the popup and icon untouched.
                var visitanteTipoDb = dbContext.VisitanteTipo.FirstOrDefault(x => x.visitante_tipo == tipoVisitante && x.condominio_id == GlobalVariables.ID_CONDOMINIO);

                if (visitanteTipoDb != null)
                {
                    // The group is searched in the current and parent condominium, while the zones
                    // are filtered only by group id and ativo.
                    var grupoDB = dbContext.Grupo
                        .WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI)
                        .FirstOrDefault(x => x.grupo == visitanteTipoDb.grupo);
                    var zonasTempoGrupo = dbContext.ZonaTempo.Where(x => x.grupo_id == visitanteTipoDb.grupo && x.ativo).ToList();

                    // The blacklist group gets a fixed message in a narrower popup, 170 wide, and
                    // returns before any other text is built.
                    if(grupoDB?.grupo == GlobalVariables.GRUPO_LISTA_NEGRA_ID)
                    {
                        paragrafo.Inlines.Add(new Run("Lista de pessoas com "));
                        paragrafo.Inlines.Add(new Bold(new Run(" acesso bloqueado "))); 
                        paragrafo.Inlines.Add(new Run("e"));
                        paragrafo.Inlines.Add(new Bold(new Run(" alerta de evento")));

                        tbInfoTipo.Document = new FlowDocument(paragrafo);
                        popup.MaxWidth = 170;

                        AbrirPopUp(infoIcon, popup, dt, tempoDeVisualizacao);
                        return;
                    }
                    else if (grupoDB?.baixa_cofre == true || zonasTempoGrupo.Count > 0 || (!string.IsNullOrEmpty(visitanteTipoDb.validade) && visitanteTipoDb.validade.ToLower().Contains("b")))
                    {
                        // Entered when the group allows one entry and one exit (baixa_cofre), has
                        // active zones, or the validity contains a b in either case. The sentence
                        // is built from runs that end in ', ', and the last one becomes a full
                        // stop further down.
                        paragrafo.Inlines.Add(new Run("Autorização para "));
                        paragrafo.Inlines.Add(new Bold(new Run(visitanteTipoDb.nome)));

                        if (grupoDB?.baixa_cofre == true)
                        {
                            paragrafo.Inlines.Add(new Run(" dá direito a "));
                            paragrafo.Inlines.Add(new Bold(new Run("uma ENTRADA ")));
                            paragrafo.Inlines.Add(new Run("e "));
                            paragrafo.Inlines.Add(new Bold(new Run("uma SAÍDA")));
                            paragrafo.Inlines.Add(new Run(", "));
                        }

                        if (zonasTempoGrupo.Count > 0)
                        {
                            paragrafo.Inlines.Add(new Run("no período de "));
                        }

                        foreach (ZonaTempo zonaTempo in zonasTempoGrupo)
                        {
                            // Each zone's seven day flags are passed Sunday first, matching
                            // NomeDoDia where index 0 is domingo, and are collapsed into day
                            // ranges.
                            string sequencia = ObterSequenciaDias(new bool[] { zonaTempo.domingo, zonaTempo.segunda, zonaTempo.terca, zonaTempo.quarta, zonaTempo.quinta, zonaTempo.sexta, zonaTempo.sabado });

                            if (sequencia.Contains(","))
                            {
                                // Only the last ', ' is replaced by ' e ': 'domingo, terça,
                                // quinta' becomes 'domingo, terça e quinta'. A single range such
                                // as 'segunda a sexta' has no comma and is left alone.
                                sequencia = sequencia.Substring(0, sequencia.LastIndexOf(", ")) + " e" + sequencia.Substring(sequencia.LastIndexOf(", ") + 1);
                            }

                            paragrafo.Inlines.Add(new Bold(new Run(sequencia)));
                            paragrafo.Inlines.Add(new Run(" das "));
                            // A TimeSpan custom format needs the colon escaped; hh is the span's
                            // hour part, so a 08:30 zone start shows as '08:30'.
                            paragrafo.Inlines.Add(new Bold(new Run(zonaTempo.inicio.ToString(@"hh\:mm"))));
                            paragrafo.Inlines.Add(new Run(" às "));
                            paragrafo.Inlines.Add(new Bold(new Run(zonaTempo.fim.ToString(@"hh\:mm"))));
                            paragrafo.Inlines.Add(new Run(", "));
                        }

                        if (!string.IsNullOrEmpty(visitanteTipoDb.validade) && visitanteTipoDb.validade.ToLower().Contains("b"))
                        {
                            // The pattern accepts a one-digit day, two-digit hours and minutes and
                            // a B or b, as in '1+18:30B'. Validity text that does not match adds
                            // nothing here.
                            System.Text.RegularExpressions.Match match = Regex.Match(visitanteTipoDb.validade, @"(\d)\+(\d{2}):(\d{2})[Bb]");
                            if (match.Success)
                            {
                                int dia = int.Parse(match.Groups[1].Value);
                                int horaFixa = int.Parse(match.Groups[2].Value);
                                int minutosFixo = int.Parse(match.Groups[3].Value);

                                // 23:59 is shown as one more whole day: '1+23:59B' reads as '2
                                // dias' and '0+23:59B' as '1 dia'.
                                if (horaFixa == 23 && minutosFixo == 59)
                                {
                                    dia++;
                                    horaFixa = 0;
                                    minutosFixo = 0;
                                }

                                var paragrafo2 = new Paragraph();
                                string compHoraSmall = minutosFixo.ToString().PadLeft(2, '0');
                                // Day and time are combined according to which is non-zero:
                                // '1+18:30B' gives '1 dia e 18:30' and '0+18:30B' gives '18:30'.
                                // When both are zero, nothing goes between 'limitado a' and the
                                // closing phrase.
                                if (dia > 0 && horaFixa > 0)
                                {
                                    paragrafo2.Inlines.Add(new Bold(new Run(GetMsgDiaHora(dia, "dia"))));
                                    paragrafo2.Inlines.Add(new Run(" e "));
                                    paragrafo2.Inlines.Add(new Bold(new Run($"{horaFixa}")));
                                    paragrafo2.Inlines.Add(new Bold(new Run(":")));
                                    paragrafo2.Inlines.Add(new Bold(new Run(compHoraSmall)));
                                }
                                else if (dia > 0 && horaFixa == 0)
                                {
                                    paragrafo2.Inlines.Add(new Bold(new Run(GetMsgDiaHora(dia, "dia"))));
                                }
                                else if (dia == 0 && horaFixa > 0)
                                {
                                    paragrafo2.Inlines.Add(new Bold(new Run($"{horaFixa}")));
                                    paragrafo2.Inlines.Add(new Bold(new Run(":")));
                                    paragrafo2.Inlines.Add(new Bold(new Run(compHoraSmall)));
                                }

                                paragrafo.Inlines.Add(new Run("limitado a "));

                                foreach (Inline inline in paragrafo2.Inlines.ToList())
                                {
                                    paragrafo.Inlines.Add(inline);
                                }
                                // The two trailing spaces of this phrase are what the clean-up
                                // below cuts, leaving 'a partir da data inicial.'.
                                paragrafo.Inlines.Add(new Run(" a partir da data inicial  "));
                            }
                        }

                        // The last run usually ends in ', ' from a zone or in the two spaces
                        // above, and its last two characters become a full stop. A run of two
                        // characters or fewer, such as a lone ', ', becomes just '.'. When the
                        // last inline is a Bold and not a Run, nothing changes.
                        Run ultimaRun = paragrafo.Inlines.LastInline as Run;
                        if (ultimaRun != null && ultimaRun.Text.Length > 2)
                        {
                            ultimaRun.Text = ultimaRun.Text.Substring(0, ultimaRun.Text.Length - 2) + ".";
                        }
                        else if (ultimaRun != null && ultimaRun.Text.Length <= 2)
                        {
                            ultimaRun.Text = ".";
                        }

                    }

                    // Any sentence built above opens the popup 340 wide. A type with no safe-box
                    // rule, zones or b validity has an empty paragraph and gets the fixed 'no
                    // restriction' text at 170 wide.
                    if (paragrafo.Inlines.Count > 0)
                    {
                        tbInfoTipo.Document = new FlowDocument(paragrafo);
                        popup.MaxWidth = 340;

                        AbrirPopUp(infoIcon, popup, dt, tempoDeVisualizacao);
                    }
                    else
                    {
                        paragrafo.Inlines.Add(new Bold(new Run("Sem restrição de acesso no período liberado")));

                        tbInfoTipo.Document = new FlowDocument(paragrafo);
                        popup.MaxWidth = 170;

                        AbrirPopUp(infoIcon, popup, dt, tempoDeVisualizacao);
                    }
                }
            }
        }

        private static void AbrirPopUp(TextBlock infoIcon, Popup popup, DispatcherTimer timer, int tempoDeVisualizacao)
        {
            // Shows the help icon and opens the popup. The timer is stopped before its interval is
            // set and then started again, so each call restarts a full countdown of
            // tempoDeVisualizacao seconds (5 by default) instead of continuing an earlier one.
            infoIcon.Visibility = Visibility.Visible;

            timer.Stop();
            timer.Interval = TimeSpan.FromSeconds(tempoDeVisualizacao);
            popup.IsOpen = true;
            timer.Start();
        }

        private static ZonaTempo ValidarZonaTempo(List<ZonaTempo> zonasTempo, DateTime dt_inicio = default(DateTime))
        {
            // Picks the zone to use on the start's weekday. The day flags map to DayOfWeek
            // numbers, with Sunday as 0.
            List<int> diasSemana = new List<int>();
            List<ZonaTempo> zonatempoFinal = new List<ZonaTempo>();

            if (dt_inicio == default(DateTime))
            {
                dt_inicio = DateTime.Now;
            }

            foreach (var zt in zonasTempo)
            {
                diasSemana.Clear();

                if (zt.domingo)
                {
                    diasSemana.AddRange(new List<int>() { 0 });
                }

                if (zt.segunda)
                {
                    diasSemana.AddRange(new List<int>() { 1 });
                }

                if (zt.terca)
                {
                    diasSemana.AddRange(new List<int>() { 2 });
                }

                if (zt.quarta)
                {
                    diasSemana.AddRange(new List<int>() { 3 });
                }

                if (zt.quinta)
                {
                    diasSemana.AddRange(new List<int>() { 4 });
                }

                if (zt.sexta)
                {
                    diasSemana.AddRange(new List<int>() { 5 });
                }

                if (zt.sabado)
                {
                    diasSemana.AddRange(new List<int>() { 6 });
                }

                // A matching zone replaces the kept one unless the kept one ends later, so the
                // list never holds more than one zone: the one with the latest end, or the later
                // one in the list when ends are equal. Example: Monday zones ending 12:00 and
                // 18:00 keep the 18:00 one.
                if (diasSemana.Contains((int)dt_inicio.Date.DayOfWeek))
                {
                    if (!zonatempoFinal.Any(x => x.fim > zt.fim))
                    {
                        zonatempoFinal.RemoveAll(x => true);
                        zonatempoFinal.Add(zt);
                    }
                }
            }

            // Null when no zone covers that weekday; DefinirValidade then sets the end to the day
            // before the start.
            if (zonatempoFinal.Count() == 1)
            {
                return zonatempoFinal.FirstOrDefault();
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Turns seven Sunday-first flags into runs of consecutive days: a run of two or more days
        /// reads 'first a last', a single day is its name. Example: [F,T,T,T,T,T,F] gives 'segunda
        /// a sexta', and [T,F,T,F,F,F,T] gives 'domingo, terça, sábado'. Runs do not wrap from
        /// Saturday to Sunday.
        /// </summary>
        private static string ObterSequenciaDias(bool[] dias)
        {
            if (dias.Length < 1)
            {
                return "Lista de dias vazia.";
            }

            StringBuilder resultado = new StringBuilder();
            // Counts the length of the current run of true flags; the run's first index is the
            // current index minus this count.
            int inicioSequencia = 0;

            for (int i = 0; i < dias.Length; i++)
            {
                if (dias[i])
                {
                    inicioSequencia++;
                }
                else if (inicioSequencia > 0)
                {
                    if (inicioSequencia > 1)
                    {
                        resultado.Append($"{NomeDoDia(i - inicioSequencia)} a {NomeDoDia(i - 1)}, ");
                    }
                    else
                    {
                        resultado.Append($"{NomeDoDia(i - 1)}, ");
                    }
                    inicioSequencia = 0;
                }
            }

            // A run still open when the loop ends finishes on the last index, Saturday, and is
            // appended without a separator.
            if (inicioSequencia > 0)
            {
                if (inicioSequencia > 1)
                {
                    resultado.Append($"{NomeDoDia(dias.Length - inicioSequencia)} a {NomeDoDia(dias.Length - 1)}");
                }
                else
                {
                    resultado.Append($"{NomeDoDia(dias.Length - 1)}");
                }
            }

            // Drops a trailing separator, which is left when the last flag is false. All flags
            // false give an empty string.
            if (resultado.Length > 2 && resultado.ToString().EndsWith(", "))
            {
                resultado.Remove(resultado.Length - 2, 2);
            }
            else if (resultado.Length > 1 && resultado.ToString().EndsWith(","))
            {
                resultado.Remove(resultado.Length - 1, 1);
            }

            return resultado.ToString();
        }

        /// <summary>
        /// The index modulo 7 names the day, Sunday first; the indices ObterSequenciaDias passes
        /// are always 0 to 6.
        /// </summary>
        private static string NomeDoDia(int indiceDia)
        {
            switch (indiceDia % 7)
            {
                case 0: return "domingo";
                case 1: return "segunda";
                case 2: return "terça";
                case 3: return "quarta";
                case 4: return "quinta";
                case 5: return "sexta";
                case 6: return "sábado";
                default: return "Dia Inválido";
            }
        }

        /// <summary>
        /// Pluralizes by adding s: 0 gives an empty string, 1 gives '1 dia' and 3 gives '3 dias'.
        /// </summary>
        private static string GetMsgDiaHora(int nQtd, string sTexto)
        {
            if (nQtd == 0) return "";
            if (nQtd == 1) return "1 " + sTexto;

            return $"{nQtd} {sTexto}s";
        }

        public static VisitanteDestino GerarVisitanteDestino(
            BuscaTipo destinoTipo,
            int destinoId,
            string autorizadoPor,
            int visitanteTipoId,
            DateTime? dtFim,
            int visitanteIdLocal,
            int? visitanteId,
            int? reservaId,
            int? pessoaCadastro,
            int? condominioOrigem,
            bool interfonar,
            int? areaId = null,
            int? unidadeId = null
        )
        {
            // Creates and saves one destination row for a visit. The destination id goes into the
            // column that matches destinoTipo. An explicit areaId or unidadeId then overwrites the
            // area or unit column whatever the type, so a MORADOR destination can also carry its
            // unit.
            using (var dbContext = new IntegradorDbContext())
            {
                var visitanteDestino = new VisitanteDestino();

                switch (destinoTipo)
                {
                    case BuscaTipo.MORADOR:
                        visitanteDestino.destino_morador_id_local = destinoId;
                        break;

                    case BuscaTipo.UNIDADE:
                        visitanteDestino.destino_unidade_id = destinoId;
                        break;

                    case BuscaTipo.CONDOMINIO:
                        visitanteDestino.destino_condominio_id = destinoId;
                        break;

                    case BuscaTipo.AREA:
                        visitanteDestino.destino_area_id = destinoId;
                        break;
                }

                if (areaId != null)
                {
                    visitanteDestino.destino_area_id = areaId;
                }

                if (unidadeId != null)
                {
                    visitanteDestino.destino_unidade_id = unidadeId;
                }

                // The start is the moment of the call, and the row is created unfinished and
                // unsynchronized.
                visitanteDestino.destino_tipo_id = (int)destinoTipo;
                visitanteDestino.autorizado_por = autorizadoPor;
                visitanteDestino.tipo_id = visitanteTipoId;
                visitanteDestino.dt_insert = DateTime.Now;
                visitanteDestino.finalizada = false;
                visitanteDestino.sincronizado = false;
                visitanteDestino.dt_ini = DateTime.Now;
                visitanteDestino.dt_fim = dtFim;
                visitanteDestino.pessoa_insert = pessoaCadastro;
                visitanteDestino.visitante_id_local = visitanteIdLocal;
                visitanteDestino.visitante_id = visitanteId;
                visitanteDestino.reserva_id = reservaId;
                visitanteDestino.condominio_origem = condominioOrigem;

                // liberacao_status is written only for interphone release; otherwise it keeps the
                // entity's default.
                if (interfonar)
                {
                    visitanteDestino.liberacao_status = (int)ModoLiberacao.Interfone;
                }

                dbContext.VisitanteDestino.Add(visitanteDestino);
                // Saved at once, so the returned entity reflects the stored row, including any key
                // the database generates.
                dbContext.SaveChanges();

                return visitanteDestino;
            }
        }

        public static string ValidarLimiteArea(
            int areaId,
            int? reservaId,
            int visitanteTipoId,
            int? unidadeId,
            DateTime? dtFim,
            int? autorizacaoIdLocal = null,
            DateTime dtInicio = default(DateTime))
        {
            // The result is null when no check applies, the number of remaining places as text, an
            // empty string when an event area has no period limits, or a message when a limit
            // blocks entry. Callers have to tell these apart by content.
            using (var dbContext = new IntegradorDbContext())
            {
                if (dtInicio == default(DateTime))
                {
                    dtInicio = DateTime.Now;
                }

                // Without a unit, or for a unit whose type is FRACIONAMENTO_DUPLEX or a higher
                // enum value, no limit applies and null is returned.
                if (!unidadeId.HasValue)
                {
                    return null;
                }

                var unidade = dbContext.Unidade.FirstOrDefault(x => x.unidade == unidadeId);

                if (unidade == null || unidade.tipo >= (int)UnidadeTipo.FRACIONAMENTO_DUPLEX)
                {
                    return null;
                }

                var area = dbContext.Area.FirstOrDefault(x => x.area == areaId);

                // Areas that are not event-type are limited per reservation. num_max_convidados
                // null or 0 means unlimited; otherwise the maximum minus the guests counted for
                // this reservation remains, e.g. 20 allowed and 18 counted gives '2'.
                if (reservaId.HasValue && area.periodo_tipo != (int)AreaPeriodoTipo.EVENTOS)
                {
                    var reserva = dbContext.Reserva.FirstOrDefault(x => x.reserva == reservaId);

                    if ((area.num_max_convidados ?? 0) == 0)
                    {
                        return "Ilimitado";
                    }

                    int quantidadeUtilizada = GetConvidadosDentroDaArea(areaId, visitanteTipoId, autorizacaoIdLocal, unidadeId, reservaId).Count();
                    int quantidadeDisponivel = GetQuantidadeDisponivel(area.num_max_convidados.Value, quantidadeUtilizada);
                    return quantidadeDisponivel > 0 ? quantidadeDisponivel.ToString() : "Limite de visitas atingido para este local.";
                }

                // A non-event area without a reservation cannot take guests.
                if (area.periodo_tipo != (int)AreaPeriodoTipo.EVENTOS)
                {
                    return "Não há nenhuma reserva para essa área comum nesta data.";
                }

                //Verificar limite simultâneo
                if (area.qtd_reserva_simultanea > 0 && LimiteSimultaneoConvidadosAtingido(visitanteTipoId, area))
                {
                    return "Limite de convidados simultâneos atingido";
                }

                // Event areas are checked per period. Each configured period (value above 0) gives
                // remaining = limit minus this type's guests in that period, never below 0. The
                // quantiadadeUtilizada variables hold this remaining count, not the used one.
                var limiteDiaAtingido = false;
                var limiteSemanaAtingido = false;
                var limiteMesAtingido = false;
                var limiteAnoAtingido = false;

                var quantiadadeUtilizadaDia = 0;
                var quantiadadeUtilizadaSemana = 0;
                var quantiadadeUtilizadaMes = 0;
                var quantiadadeUtilizadaAno = 0;

                List<ConvidadoArea> convidadosNoLocal = GetConvidadosDentroDaArea(
                    areaId,
                    visitanteTipoId,
                    autorizacaoIdLocal,
                    unidadeId);

                // The day count takes guests whose start falls on the start's date.
                if (area.qtd_reserva_dia > 0)
                {
                    int quantidadeDisponivel = GetQuantidadeDisponivel(area.qtd_reserva_dia.Value,
                        convidadosNoLocal.Where(x => x.dt_inicio.HasValue && x.dt_inicio.Value.Date == dtInicio.Date).Count());

                    limiteDiaAtingido = quantidadeDisponivel <= 0;
                    quantiadadeUtilizadaDia = quantidadeDisponivel;
                }

                // The week runs from Sunday but keeps the start's clock time: a Wednesday 10:00
                // start gives Sunday 10:00 up to the next Sunday 09:59:59.999. A guest counts when
                // either its start or its end lies inside that span.
                if (area.qtd_reserva_semana > 0)
                {
                    var diaDaSemana = (int)dtInicio.DayOfWeek;
                    var primeiroDia = dtInicio.AddDays(-diaDaSemana);
                    var ultimoDia = dtInicio.AddDays(7 - diaDaSemana).AddMilliseconds(-1);
                    int quantidadeDisponivel = GetQuantidadeDisponivel(area.qtd_reserva_semana.Value,
                        convidadosNoLocal.Where(x => (x.dt_inicio >= primeiroDia && x.dt_inicio <= ultimoDia) || (x.dt_fim >= primeiroDia && x.dt_fim <= ultimoDia)).Count());

                    limiteSemanaAtingido = quantidadeDisponivel <= 0;
                    quantiadadeUtilizadaSemana = quantidadeDisponivel;
                }

                // The month count compares the calendar month and year of the guest's start with
                // those of the start given; the year count compares the year only.
                if (area.qtd_reserva_mes > 0)
                {
                    int quantidadeDisponivel = GetQuantidadeDisponivel(area.qtd_reserva_mes.Value,
                        convidadosNoLocal.Where(x => x.dt_inicio.HasValue && x.dt_inicio.Value.Month == dtInicio.Month && x.dt_inicio.Value.Year == dtInicio.Year).Count());

                    limiteMesAtingido = quantidadeDisponivel <= 0;
                    quantiadadeUtilizadaMes = quantidadeDisponivel;
                }

                if (area.qtd_reserva_ano > 0)
                {
                    int quantidadeDisponivel = GetQuantidadeDisponivel(area.qtd_reserva_ano.Value,
                        convidadosNoLocal.Where(x => x.dt_inicio.HasValue && x.dt_inicio.Value.Year == dtInicio.Year).Count());

                    limiteAnoAtingido = quantidadeDisponivel <= 0;
                    quantiadadeUtilizadaAno = quantidadeDisponivel;
                }

                // Exhausted limits are reported first, from the shortest period to the longest.
                if (limiteDiaAtingido)
                {
                    return "Limite de visitas diário atingido para este local.";
                }

                if (limiteSemanaAtingido)
                {
                    return "Limite de visitas na semana foi atingido para este local.";
                }

                if (limiteMesAtingido)
                {
                    return "Limite de visitas mensal foi atingido para este local.";
                }

                if (limiteAnoAtingido)
                {
                    return "Limite de visitas anual foi atingido para este local.";
                }

                // When no limit is exhausted, the remaining count of the shortest configured
                // period is returned. Example: a day limit of 3 with 1 used and a week limit of 10
                // with 9 used gives '2'.
                if (quantiadadeUtilizadaDia > 0)
                {
                    return quantiadadeUtilizadaDia.ToString();
                }

                if (quantiadadeUtilizadaSemana > 0)
                {
                    return quantiadadeUtilizadaSemana.ToString();
                }

                if (quantiadadeUtilizadaMes > 0)
                {
                    return quantiadadeUtilizadaMes.ToString();
                }

                if (quantiadadeUtilizadaAno > 0)
                {
                    return quantiadadeUtilizadaAno.ToString();
                }

                // An event area with no period limit returns an empty string, unlike the null
                // returned when no check applies.
                return "";
            }
        }

        /// <summary>
        /// Remaining places, never negative: 5 allowed and 7 used gives 0.
        /// </summary>
        private static int GetQuantidadeDisponivel(int total, int utilizados)
        {
            int quantidadeDisponivel = total - utilizados;

            if (quantidadeDisponivel < 0)
            {
                quantidadeDisponivel = 0;
            }

            return quantidadeDisponivel;
        }

        /// <summary>
        /// Método para pegar Id de Area de um tipo de visitante
        /// </summary>
        /// <param name="visitanteTipoId">Id do tipo de visitante</param>
        public static int? GetAreaFromVisitanteTipo(int visitanteTipoId)
        {
            // The type's areas column holds area ids separated by commas. Empty entries are
            // skipped, and a non-numeric entry makes int.Parse throw.
            using (var dbContext = new IntegradorDbContext())
            {
                var vt = dbContext.VisitanteTipo.FirstOrDefault(x => x.visitante_tipo == visitanteTipoId && x.condominio_id == GlobalVariables.ID_CONDOMINIO);

                if (vt == null || string.IsNullOrWhiteSpace(vt.areas))
                {
                    return null;
                }

                IEnumerable<int> areaIds = vt.areas.Split(',').Where(x => !String.IsNullOrWhiteSpace(x)).Select(x => int.Parse(x));

                if (!areaIds.Any())
                {
                    return null;
                }

                // Returns the first of those areas that is event-type. The query selects an id,
                // and FirstOrDefault gives 0 when nothing matches; 0 is turned into null below.
                var qtdAreasSimultanea = dbContext.Area.Where(x => areaIds.Contains(x.area) && x.periodo_tipo == (int)AreaPeriodoTipo.EVENTOS).Select(x => x.area).FirstOrDefault();

                return qtdAreasSimultanea == 0 ? null : (int?)qtdAreasSimultanea;
            }
        }

        /// <summary>
        /// Método para pegar Id de Area para uma reserva de area comum
        /// </summary>
        /// <param name="reservaId">Id de reserva pai</param>
        public static int? GetAreaFromReserva(int reservaId)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                // Returns the area of the reservation with this id, or the default value of that
                // column when no reservation matches.
                return dbContext.Reserva.Where(x => x.reserva == reservaId).Select(x => x.area).FirstOrDefault();
            }
        }

        /// <summary>
        /// Método para pegar o limite de area
        /// </summary>
        /// <param name="areaId">Id de area</param>
        public static int GetLimiteArea(int areaId)
        {
            // Returns the one limit that applies to the area, in the same order ValidarLimiteArea
            // checks: the per-reservation maximum for non-event areas, otherwise the first
            // configured limit of day, week, month and year. 0 means no limit or no area.
            using (var dbContext = new IntegradorDbContext())
            {
                var area = dbContext.Area.FirstOrDefault(x => x.area == areaId);

                if (area == null)
                {
                    return 0;
                }

                if (area.periodo_tipo != (int)AreaPeriodoTipo.EVENTOS)
                {
                    return area.num_max_convidados ?? 0;
                }

                if (area.qtd_reserva_dia > 0)
                {
                    return area.qtd_reserva_dia ?? 0;
                }

                if (area.qtd_reserva_semana > 0)
                {
                    return area.qtd_reserva_semana ?? 0;
                }

                if (area.qtd_reserva_mes > 0)
                {
                    return area.qtd_reserva_mes ?? 0;
                }

                if (area.qtd_reserva_ano > 0)
                {
                    return area.qtd_reserva_ano ?? 0;
                }

                return 0;
            }
        }

        /// <summary>
        /// Método que faz a validação de data
        /// </summary>
        /// <param name="dtValidade">Data validadee</param>
        /// <param name="autorizacao">Autorização de visitante</param>
        /// <param name="tipoVisitante">Tipo de Visitante</param>
        public static (int? reservaId, int? areaId, string msg) ValidarReserva(
            DateTime? dtValidade,
            AutorizacaoAcesso autorizacao,
            int tipoVisitante,
            BuscaDestinoItem destinoSelecionado)
        {
            // All three results stay null when no validity is given or no area applies.
            int? reservaId = null;
            int? areaId = null;
            string msg = null;

            if (dtValidade != null)
            {
                // An authorization tied to a reservation takes that reservation's area; otherwise
                // the visitor type's event area is used.
                if (autorizacao?.reserva_id != null)
                {
                    areaId = GetAreaFromReserva(autorizacao.reserva_id.Value);
                }
                else
                {
                    areaId = GetAreaFromVisitanteTipo(tipoVisitante);
                }

                if (areaId != null)
                {
                    // Without a reservation on the authorization, AcessoController infers one from
                    // the area.
                    reservaId = autorizacao?.reserva_id ?? AcessoController.InferirReserva(areaId.Value)?.reserva;

                    // The unit comes from the authorization first, then from the chosen
                    // destination: the Id itself for a unit, or the unit of the resident with that
                    // local id. Other destination types leave it null, and ValidarLimiteArea then
                    // returns null.
                    var unidadeId = autorizacao?.unidade_id;

                    if (unidadeId == null)
                    {
                        if (destinoSelecionado?.Tipo == BuscaTipo.UNIDADE)
                        {
                            unidadeId = destinoSelecionado.Id;
                        }
                        else if (destinoSelecionado?.Tipo == BuscaTipo.MORADOR)
                        {
                            using (var dbContext = new IntegradorDbContext())
                            {
                                unidadeId = dbContext.Morador.FirstOrDefault(x => x.id_local == destinoSelecionado.Id).unidade_id;
                            }
                        }
                    }

                    // The validity is passed as the end, and the start is left to default to now
                    // inside ValidarLimiteArea, so the period counts are based on today.
                    msg = ValidarLimiteArea(
                        areaId.Value,
                        reservaId,
                        tipoVisitante,
                        unidadeId,
                        dtValidade.Value,
                        autorizacao?.id_local);
                }
            }

            return (reservaId, areaId, msg);
        }

        public static (Visitante visitante, AutorizacaoAcesso autorizacao) CompletarDadosDocumento(
            string tipoDocumento,
            string documento,
            string estado,
            string pais)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                Visitante visitante = null;
                AutorizacaoAcesso autorizacao = null;
                // The visitor search compares the stored document with both the typed text and its
                // alphanumeric form; the authorization search compares only the alphanumeric form.
                var documentoAlphanumeric = Util.GetAlphanumeric(documento);

                tipoDocumento = tipoDocumento.ToLower();

                // Searches active visitors with a non-empty document in the current or parent
                // condominium. Type 't' matches any document type. For 'rg' the issuing state or
                // the country name must also match; other types match on the number alone. The
                // most recently inserted match wins.
                visitante = dbContext.Visitante
                    .WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI)
                    .Where(x => x.ativo == true &&
                        (tipoDocumento == "t" || x.documento_tipo.ToLower() == tipoDocumento.ToLower()) &&
                        x.documento != "" &&
                        (x.documento == documentoAlphanumeric || x.documento == documento) &&
                        (tipoDocumento == "t" ||
                        tipoDocumento != "rg" ||
                            (x.documento_uf_id == estado) ||
                            (x.pais.nome == pais))
                    )
                    .OrderByDescending(x => x.dt_insert).FirstOrDefault();

                // An active authorization whose date window includes now is searched only when no
                // visitor matched, newest local id first, so at most one half of the result is
                // non-null.
                if (visitante == null)
                {
                    autorizacao = dbContext.AutorizacaoAcesso
                        .WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI)
                        .Where(x => x.ativo &&
                            x.dt_inicio <= DateTime.Now &&
                            x.dt_fim >= DateTime.Now &&
                            (tipoDocumento == "t" || x.documento_tipo == tipoDocumento) &&
                            x.documento != "" &&
                            x.documento == documentoAlphanumeric
                        )
                        .OrderByDescending(x => x.id_local)
                        .FirstOrDefault();
                }

                return (visitante, autorizacao);
            }
        }

        /// <summary>
        /// Ends a visitor's current visit: closes occurrences, marks the visitor finished when no
        /// occurrence was open, frees the parking spot, expires the given credential and pushes it
        /// to equipment, then records an exit event.
        /// </summary>
        public static void RegistrarSaida(
            int? visitanteIdLocal,
            int? dispositivoIdLocal,
            int pessoaCadastro)
        {
            try
            {
                // Nothing happens without a visitor id or when the visitor's last visit is already
                // finished; no exit event is recorded then.
                if (visitanteIdLocal == null)
                {
                    return;
                }

                using (var dbContext = new IntegradorDbContext())
                {
                    var visitante = dbContext.Visitante.FirstOrDefault(x => x.id_local == visitanteIdLocal);

                    if (visitante.ult_visita_finalizada == true)
                    {
                        return;
                    }

                    // The debug log names the logged operator and is skipped when nobody is logged
                    // in.
                    if (GlobalVariables.PessoaLogada != null)
                    {
                        LogManager.Add(
                            ModuloTipo.Acesso,
                            Util.GetIPMachine(),
                            LogTipo.Debug,
                            $"Registro de saida de visitante - {GlobalVariables.PessoaLogada?.nome}({pessoaCadastro}) registrou a saída do visitante {visitante.nome} com documento {visitante.documento}");
                    }

                    // The open occurrence is closed in the operator's name. Any other occurrence
                    // of this visitor with no exit and not finished is closed in the name of the
                    // automatic-registration person.
                    var ocorrencia = OcorrenciaController.GetOcorrenciaAbertaVisitante(visitanteIdLocal.Value);

                    if (ocorrencia != null)
                    {
                        OcorrenciaController.FinalizarOcorrencia(ocorrencia.id_local, pessoaCadastro, DateTime.Now, true, true);
                    }

                    var ocorrenciasPendentes = dbContext.Ocorrencia.Where(x => x.visitante_id_local == visitanteIdLocal && (x.dt_saida == null) && (x.finalizada == false)).ToList();

                    foreach (var ocorr in ocorrenciasPendentes)
                    {
                        OcorrenciaController.FinalizarOcorrencia(ocorr.id_local, GlobalVariables.PESSOA_REGISTRO_AUTOMATICO, DateTime.Now, false, true);
                    }

                    // When no occurrence was open, the visitor record is marked finished here: the
                    // resident note is cleared and the exit time stamped. When one was open, this
                    // method only calls FinalizarOcorrencia for it.
                    if (ocorrencia == null)
                    {
                        visitante.ult_visita_finalizada = true;
                        visitante.obs_morador = null;
                        visitante.ult_visita_dt_fim = DateTime.Now;
                        visitante.sincronizado = false;
                        visitante.dt_update = DateTime.Now;

                        dbContext.SaveChanges();

                        Util.LogVisitanteIfDataIgual(visitante.ult_visita_dt_ini, visitante.ult_visita_dt_fim, visitante.id_local, visitante.visitante, "RegistrarSaida");
                        LogManager.Add(null, LogTipo.Debug, $"Finalizada visita de visitante {visitante.nome}, id_local {visitante.id_local}, dt_saida = {visitante.ult_visita_dt_fim}, c:3");
                    }

                    // The parking spot is freed on every path that reaches this line, with or
                    // without an occurrence.
                    DesocuparVaga(visitanteIdLocal.Value, visitante.visitante);

                    // Without a device id, or when no device row has it, the method returns here
                    // and the exit event below is not registered.
                    if (dispositivoIdLocal == null)
                    {
                        return;
                    }

                    var dispositivos = dbContext.Dispositivo.Where(x => x.id_local == dispositivoIdLocal).ToList();

                    if (!dispositivos.Any())
                    {                       
                        return;
                    }

                    // Each device is expired at the moment of exit and saved before its module
                    // entry is updated with true and the equipment is told.
                    dispositivos.ForEach((dispositivo) =>
                    {
                        dispositivo.dt_fim = DateTime.Now;
                        dispositivo.dt_update = DateTime.Now;
                        dispositivo.sincronizado = false;

                        dbContext.SaveChanges();

                        DispositivoController.GerenciarDispositivoModulo(
                            dispositivo.id_local,
                            true);

                        // A type 11 credential held by a visitor and not by an authorization
                        // triggers a pre-registration write when pre-registration is on; that task
                        // is not awaited.
                        if (GlobalVariables.PRE_CADASTRA_VISITANTE && dispositivo?.tipo_id == 11 &&
                            dispositivo?.visitante_id_local != null && dispositivo?.autorizacao_acesso_id_local == null)
                        {
                            int? dispIdLocal = dispositivo.id_local;
                            AuditoriaController.GerenciarEscritaPreCadastro(null, dispIdLocal, false).DoNotAwait();
                        }

                        // With equipment connection on, the device is written in a background
                        // task; otherwise it is sent through the hub client. The hub task opens
                        // its own context and reloads the device by id, because it can run after
                        // the outer context is disposed and a DbContext is not meant for use
                        // across threads.
                        if (GlobalVariables.Conectar_equipamentos)
                        {
                            Task.Factory.StartNew(async () =>
                            {
                                DispositivoController.EscreverDispositivos(dispositivo.id_local, false);
                            });
                        }
                        else
                        {
                            Task.Factory.StartNew(() =>
                            {
                                using (var contextoTarefa = new IntegradorDbContext())
                                {
                                    HubClientController.CadastrarDispositivo(contextoTarefa.Dispositivo.FirstOrDefault(x => x.id_local == dispositivo.id_local));
                                }
                            });
                        }
                    });

                    // The exit event carries the open occurrence's id, or null when none was open.
                    EventoController.RegistrarEventoAcesso(
                        MiveMex.Enumeration.EventoTipoGeral.ACESSO_REGISTRAR_SAIDA,
                        pessoaCadastro,
                        ocorrencia?.id_local,
                        visitante.id_local);
                }
            }
            catch (Exception ex)
            {
                // Every failure is logged and rethrown, so callers still see it.
                LogManager.AddLogExcecao(null, "Erro ao registrar saída de visitante", ex, DateTime.Now, false, null);

                throw;
            }
        }

        /// <summary>
        /// Frees the parking spot this visitor occupies, if any, and writes an exit entry to the
        /// spot's access log.
        /// </summary>
        public static void DesocuparVaga(int visitanteIdLocal, int? visitanteId)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                var ocupanteDb = dbContext.UnidadeOcupante.FirstOrDefault(x => x.ocupante_visitante_id_local == visitanteIdLocal);

                if (ocupanteDb == null)
                {
                    return;
                }

                // Records the occupant's exit through VagasController before the log entry is
                // written.
                VagasController.SalvarOcupante(dbContext, ocupanteDb, null, null, null, null, ControleVagaAcao.Saida);

                string obs = "";
                if (GlobalVariables.PessoaLogada != null)
                {
                    var morador = dbContext.Morador.Where(x => x.pessoa_id_local == GlobalVariables.PessoaLogada.id_local).FirstOrDefault();

                    // The log text names the operator when someone is logged in.
                    obs = $"Vaga {ocupanteDb.unidade.nome}({ocupanteDb.unidade_id}) desocupada na baixa manual de visitante por operador {GlobalVariables.PessoaLogada.nome}({GlobalVariables.PessoaLogada.id_local})";
                }
                else
                {
                    obs = $"Vaga {ocupanteDb.unidade.nome}({ocupanteDb.unidade_id}) desocupada na baixa manual de visitante";
                }

                // The log entry is filed under the unit's parent unit, or under its renting unit
                // when it has no parent.
                VagasController.AddAcessoVagaLog((ocupanteDb.unidade.unidade_pai ?? ocupanteDb.unidade.unidade_locadora).Value,
                    ocupanteDb.unidade_id,
                    null, null,
                    visitanteIdLocal,
                    visitanteId,
                    null, null,
                    ControleVagaAcao.Saida,
                    true,
                    0,
                    obs,
                    null, null, null, null,
                    DateTime.Now
                    );
            }
        }

        public static Visitante SalvarRegistroVisitante(
            int? visitanteIdLocal,
            int visitanteTipo,
            string documentoTipo,
            string documento,
            string documentoEstado,
            string documentoPais,
            string nome,
            string empresa,
            string email,
            string telefone,
            string obsMorador,
            string obsPortaria,
            string endereco,
            string enderecoNumero,
            string enderecoBairro,
            string enderecoCep,
            string enderecoEstado,
            string enderecoCidade,
            string enderecoComplemento,
            string obsComplementar1,
            string obsComplementar2,
            DateTime? dtNascimento,
            string foto,
            string veiculoPlaca,
            string veiculoMarcaModelo,
            string veiculoCor,
            BuscaDestinoItem destinoSelecionado,
            DateTime? dtValidade,
            int? autorizacaoIdLocal,
            int? dispositivoIdLocal,
            int? pessoaCadastro)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                // Creates or updates a visitor record and links its authorization, photo and
                // device validity. The record used is the one with visitanteIdLocal when given,
                // else the newest one in this condominium with the same document, else a new one.
                Visitante visitante = null;

                try
                {
                    if (visitanteIdLocal != null)
                    {
                        visitante = dbContext.Visitante.FirstOrDefault(x => x.id_local == visitanteIdLocal);
                    }
                    else
                    {
                        // The document search is skipped for an empty document or one made of a
                        // single repeated character, such as '0000000', so such values always lead
                        // to a new record.
                        if (documento.Length > 0 && documento.Distinct().Count() > 1)
                        {
                            string documentoAlphanumeric = Util.GetAlphanumeric(documento);

                            // For 'rg' the state or country must match as well; only the
                            // alphanumeric form and the exact document type given are compared.
                            visitante = dbContext.Visitante
                                .WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI)
                                .Where(x => x.documento_tipo == documentoTipo &&
                                    x.documento == documentoAlphanumeric &&
                                    (documentoTipo != "rg" ||
                                        (documentoEstado != null && x.documento_uf_id == documentoEstado) ||
                                        (documentoPais != null && x.pais.nome == documentoPais))
                                )
                                .OrderByDescending(x => x.dt_insert).FirstOrDefault();
                        }
                        if (visitante == null)
                        {
                            visitante = new Visitante();
                        }
                    }

                    // The name is trimmed, capitalized by Util.PrimeiraEmMaiusculo and stored
                    // again without accents for searching.
                    visitante.nome = Util.PrimeiraEmMaiusculo(nome.Trim());
                    visitante.nome_busca = Util.RemoverAcentos(visitante.nome);
                    // A blacklisted visitor keeps the blacklist type whatever type is passed in.
                    if (visitante.visitante_tipo_id != (int)VisitanteTipoCustomizado.LISTA_NEGRA)
                    {
                        visitante.visitante_tipo_id = visitanteTipo;
                    }
                    visitante.documento_tipo = documentoTipo.ToLower();
                    visitante.documento = Util.GetAlphanumeric(documento);
                    visitante.documento_uf_id = !string.IsNullOrEmpty(documentoEstado) ? documentoEstado : null;
                    visitante.pais_id = !string.IsNullOrEmpty(documentoPais) ? documentoPais : null;
                    // Optional fields follow one rule: when the visitor is edited by
                    // visitanteIdLocal they are always written, so a blank input clears them; when
                    // the record is new or matched by document, a blank input keeps the stored
                    // value.
                    if (!string.IsNullOrWhiteSpace(empresa?.Trim()) || visitanteIdLocal.HasValue)
                    {
                        visitante.empresa = empresa?.Trim();
                    }

                    if (!string.IsNullOrWhiteSpace(email?.Trim()) || visitanteIdLocal.HasValue)
                    {
                        visitante.email = email?.Trim();
                    }

                    // The phone is normalized by Util.arrumaTelefone before the blank test, so an
                    // input it reduces to blank counts as blank.
                    if (!string.IsNullOrWhiteSpace(Util.arrumaTelefone(telefone)) || visitanteIdLocal.HasValue)
                    {
                        visitante.telefone1 = Util.arrumaTelefone(telefone);
                    }

                    if (!string.IsNullOrWhiteSpace(obsMorador?.Trim()) || visitanteIdLocal.HasValue)
                    {
                        visitante.obs_morador = obsMorador?.Trim();
                    }

                    if (!string.IsNullOrWhiteSpace(obsPortaria?.Trim()) || visitanteIdLocal.HasValue)
                    {
                        visitante.obs_portaria = obsPortaria?.Trim();
                    }

                    // A birth date is written only when given; a date before 1900 raises
                    // ValidationException.
                    if (dtNascimento != null)
                    {
                        if (dtNascimento < new DateTime(1900, 01, 01))
                        {
                            throw new ValidationException("Data de nascimento inválida.");
                        }

                        visitante.dt_nascimento = dtNascimento;
                    }

                    if (!string.IsNullOrWhiteSpace(endereco) || visitanteIdLocal.HasValue)
                    {
                        visitante.endereco = endereco;
                    }

                    if (!string.IsNullOrWhiteSpace(enderecoNumero) || visitanteIdLocal.HasValue)
                    {
                        visitante.endereco_numero = enderecoNumero;
                    }

                    if (!string.IsNullOrWhiteSpace(enderecoBairro) || visitanteIdLocal.HasValue)
                    {
                        visitante.endereco_bairro = enderecoBairro;
                    }

                    if (!string.IsNullOrWhiteSpace(enderecoCep) || visitanteIdLocal.HasValue)
                    {
                        visitante.endereco_cep = enderecoCep;
                    }

                    if (!string.IsNullOrWhiteSpace(enderecoEstado) || visitanteIdLocal.HasValue)
                    {
                        visitante.endereco_estado = enderecoEstado;
                    }

                    if (!string.IsNullOrWhiteSpace(enderecoCidade) || visitanteIdLocal.HasValue)
                    {
                        visitante.endereco_cidade = enderecoCidade;
                    }

                    if (!string.IsNullOrWhiteSpace(obsComplementar1) || visitanteIdLocal.HasValue)
                    {
                        visitante.endereco_observacao1 = obsComplementar1;
                    }

                    if (!string.IsNullOrWhiteSpace(obsComplementar2) || visitanteIdLocal.HasValue)
                    {
                        visitante.endereco_observacao2 = obsComplementar2;
                    }

                    if (!string.IsNullOrWhiteSpace(enderecoComplemento) || visitanteIdLocal.HasValue)
                    {
                        visitante.endereco_complemento = enderecoComplemento;
                    }

                    // The photo is overwritten only when supplied; null keeps the stored photo.
                    if (foto != null)
                    {
                        visitante.foto = foto;
                    }

                    // The plate is normalized by removing hyphens and spaces and upper-casing, so
                    // 'abc-1234' becomes 'ABC1234'.
                    if (!string.IsNullOrWhiteSpace(veiculoPlaca?.Replace("-", "").Replace(" ", "").ToUpper()) || visitanteIdLocal.HasValue)
                    {
                        visitante.veiculo_placa = veiculoPlaca?.Replace("-", "").Replace(" ", "").ToUpper();
                    }

                    if (!string.IsNullOrWhiteSpace(veiculoMarcaModelo) || visitanteIdLocal.HasValue)
                    {
                        visitante.veiculo_marca_modelo = veiculoMarcaModelo;
                    }

                    if (!string.IsNullOrWhiteSpace(veiculoCor) || visitanteIdLocal.HasValue)
                    {
                        visitante.veiculo_cor = veiculoCor;
                    }

                    if (autorizacaoIdLocal != null)
                    {
                        // The interphone flag is copied from the authorization; when no row
                        // matches, the flag gets the selected column's default value.
                        visitante.interfonar = dbContext.AutorizacaoAcesso.Where(x => x.id_local == autorizacaoIdLocal).Select(x => x.interfonar).FirstOrDefault();
                    }

                    if (destinoSelecionado != null)
                    {
                        // A null or false ult_visita_finalizada counts as an open visit. An open
                        // visit with no recorded destination takes the chosen one, as a
                        // condominium id or as a unit.
                        var hasVisitaAberta = visitante.ult_visita_finalizada == null || visitante.ult_visita_finalizada == false;

                        if (hasVisitaAberta && visitante.ultima_visita_condominio_id == null && visitante.ultima_visita_unidade_id == null)
                        {
                            if (destinoSelecionado.Tipo == BuscaTipo.CONDOMINIO)
                            {
                                visitante.ultima_visita_condominio_id = destinoSelecionado.Id;
                            }
                            else
                            {
                                visitante.ultima_visita_unidade_id = destinoSelecionado.Unidade;
                            }
                        }
                        else if (hasVisitaAberta && (
                            (destinoSelecionado.Tipo == BuscaTipo.CONDOMINIO && visitante.ultima_visita_condominio_id != destinoSelecionado.Id) ||
                            (visitante.ultima_visita_unidade_id != destinoSelecionado.Unidade)))
                        {
                            // An open visit toward a different destination is ended with
                            // RegistrarSaida when the caller is the automatic-registration person;
                            // an operator gets VisitanteDestinoException instead. The unit
                            // comparison applies to every destination type, so a condominium
                            // destination whose Unidade differs from the stored unit also counts
                            // as different.
                            if (pessoaCadastro == GlobalVariables.PESSOA_REGISTRO_AUTOMATICO)
                            {
                                RegistrarSaida(visitante.id_local, dispositivoIdLocal, pessoaCadastro.Value);
                            }
                            else
                            {
                                throw new VisitanteDestinoException();
                            }
                        }
                    }

                    visitante.ativo = true;
                    visitante.sincronizado = false;

                    // id_local 0 marks an entity not yet saved: it gets the insert time, the
                    // creating person and the current condominium. An existing record gets only
                    // dt_update.
                    if (visitante.id_local == 0)
                    {
                        visitante.dt_insert = DateTime.Now;
                        visitante.pessoa = pessoaCadastro;
                        visitante.condominio_id = GlobalVariables.ID_CONDOMINIO;

                        dbContext.Visitante.Add(visitante);
                    }
                    else
                    {
                        visitante.dt_update = DateTime.Now;
                    }

                    dbContext.SaveChanges();

                    // foto is either the path of an existing file, whose bytes are read, or base64
                    // text, which Convert.FromBase64String decodes and rejects with
                    // FormatException if invalid. The gallery is written after the save, once the
                    // visitor has its local id.
                    if (foto != null)
                    {
                        if(System.IO.File.Exists(foto))
                            GaleriaRepository.AddOrUpdate(null, visitante.id_local, null, System.IO.File.ReadAllBytes(foto));
                        else
                        {
                            var fotoB64 = Convert.FromBase64String(foto);
                            GaleriaRepository.AddOrUpdate(null, visitante.id_local, null, fotoB64);
                        }
                    }

                    // When the visitor was not passed by id, the authorization is linked to it: it
                    // takes the visitor's ids, the photo is copied toward the side that lacks it
                    // (the visitor's wins), and the authorization's active time zones are copied
                    // to the visitor.
                    if (autorizacaoIdLocal != null && visitanteIdLocal == null)
                    {
                        var autorizacao = dbContext.AutorizacaoAcesso.FirstOrDefault(x => x.id_local == autorizacaoIdLocal);

                        if (autorizacao != null)
                        {
                            autorizacao.visitante_id_local = visitante.id_local;
                            autorizacao.visitante_id = visitante.visitante;
                            autorizacao.dt_update = DateTime.Now;
                            autorizacao.sincronizado = false;

                            if (!string.IsNullOrEmpty(visitante.foto))
                            {
                                autorizacao.foto = visitante.foto;
                            }
                            else if (!string.IsNullOrEmpty(autorizacao.foto))
                            {
                                // The visitor is tracked by the same context, so the SaveChanges
                                // below also stores this photo on it.
                                visitante.foto = autorizacao.foto;
                            }

                            dbContext.SaveChanges();

                            CopiarZonaTempoAutorizacao(visitante.id_local, visitante.visitante, autorizacaoIdLocal.Value, pessoaCadastro);
                        }
                    }
                    else if (autorizacaoIdLocal != null && visitanteIdLocal != null && !string.IsNullOrEmpty(visitante.foto))
                    {
                        // A visitor passed by id only pushes its photo to the authorization.
                        var autorizacao = dbContext.AutorizacaoAcesso.FirstOrDefault(x => x.id_local == autorizacaoIdLocal);

                        if (autorizacao != null)
                        {
                            autorizacao.dt_update = DateTime.Now;
                            autorizacao.sincronizado = false;

                            if (!string.IsNullOrEmpty(visitante.foto))
                            {
                                autorizacao.foto = visitante.foto;
                            }

                            dbContext.SaveChanges();
                        }
                    }

                    // Without an authorization, an open visit with a known device has the device's
                    // end moved to the new validity. Here only false counts as open; null does
                    // not, unlike the destination check above.
                    if (autorizacaoIdLocal == null && visitante.ult_visita_finalizada == false && dispositivoIdLocal != null && dtValidade != null)
                    {
                        var dispositivoDb = dbContext.Dispositivo.FirstOrDefault(x => x.id_local == dispositivoIdLocal);

                        if (dispositivoDb.dt_fim != dtValidade.Value)
                        {
                            dispositivoDb.dt_fim = dtValidade;
                            dispositivoDb.sincronizado = false;

                            dbContext.SaveChanges();
                        }
                    }

                    return visitante;
                }
                catch (Exception ex) when (ex.GetType() != typeof(VisitanteDestinoException))
                {
                    // The filter lets VisitanteDestinoException through without logging; every
                    // other exception is logged with the visitor and rethrown.
                    LogManager.AddLogExcecao(null, "Erro ao salvar visitante", ex, DateTime.Now, false, visitante);

                    throw;
                }
            }
        }

        private static void CopiarZonaTempoAutorizacao(int visitanteIdLocal, int? visitanteId, int autorizacaoIdLocal, int? pessoaCadastro)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                // Each active time zone of the authorization is copied as a new active,
                // unsynchronized zone owned by the visitor, keeping its dates, hours, day flags,
                // holiday flag and group. Each copy is saved with its own SaveChanges.
                var zonasTempo = dbContext.ZonaTempo.Where(x => x.autorizacao_acesso_id_local == autorizacaoIdLocal && x.ativo).ToList();

                foreach (var item in zonasTempo)
                {
                    var zt = new ZonaTempo()
                    {
                        visitante_id_local = visitanteIdLocal,
                        visitante_id = visitanteId,
                        dt_ini = item.dt_ini,
                        dt_fim = item.dt_fim,
                        inicio = item.inicio,
                        fim = item.fim,
                        grupo_id = item.grupo_id,
                        domingo = item.domingo,
                        segunda = item.segunda,
                        terca = item.terca,
                        quarta = item.quarta,
                        quinta = item.quinta,
                        sexta = item.sexta,
                        sabado = item.sabado,
                        feriado = item.feriado,
                        ativo = true,
                        dt_insert = DateTime.Now,
                        sincronizado = false,
                        pessoa = pessoaCadastro,
                        condominio_id = GlobalVariables.ID_CONDOMINIO
                    };

                    dbContext.ZonaTempo.Add(zt);
                    dbContext.SaveChanges();
                }
            }
        }

        /// <summary>
        /// Registers an entry for a saved visitor: saves the credential, opens an occurrence, then
        /// prepares the credential for the equipment.
        /// </summary>
        public static (Ocorrencia ocorrencia, Dispositivo dispositivo) RegistrarAcesso(
            Visitante visitante,
            Dispositivo dispositivoExistente,
            DateTime? dtValidade,
            int dispositivoTipo,
            string serial,
            string serialExibicao,
            string serialWiegand,
            string contador,
            string atalho,
            bool edicaoBiometria,
            BiometriaCadastro biometria,
            int? destinoUnidade,
            int? destinoCondominio,
            string autorizadoPor,
            int? pessoaCadastro,
            int condominioOrigem,
            int? totemLiberacaoModo)
        {
            try
            {
                // A missing visitor returns (null, null); a blacklisted visitor raises
                // ValidationException before anything is written.
                if (visitante == null)
                {
                    return (null, null);
                }

                if (visitante.visitante_tipo_id == (int)VisitanteTipoCustomizado.LISTA_NEGRA)
                {
                    throw new ValidationException("Não é possível registrar acesso para um visitante na lista negra");
                }

                // The credential is saved first so its ids can go on the occurrence; the
                // occurrence is created even when no credential results.
                Dispositivo dispositivo = SalvarDispositivo(
                    visitante,
                    dispositivoExistente,
                    dtValidade,
                    dispositivoTipo,
                    serial,
                    serialExibicao,
                    serialWiegand,
                    contador,
                    atalho,
                    edicaoBiometria,
                    biometria,
                    pessoaCadastro);

                Ocorrencia ocorrencia = OcorrenciaController.CriarOcorrenciaVisitante(visitante.id_local, destinoUnidade, destinoCondominio, dispositivo?.id_local, dispositivo?.dispositivo, null, autorizadoPor: autorizadoPor, condominioOrigem: condominioOrigem);

                // With no credential the method returns (null, null), though the occurrence was
                // already created.
                if (dispositivo == null)
                {
                     LogManager.Add(null, LogTipo.Debug, $"Registro para visitante {visitante.nome}, id_local {visitante.id_local} sem dispositivo");

                    return (null, null);
                }

                // A totem release without biometry returns the occurrence without the device and
                // skips EncerrarDispAutVisitante and the module update.
                if (totemLiberacaoModo == (int)ModoLiberacao.SemBiometria)
                {
                    return (ocorrencia, null);
                }

                // Only on this path are EncerrarDispAutVisitante and then the module update with
                // false called, in that order.
                EncerrarDispAutVisitante(visitante.id_local);

                DispositivoController.GerenciarDispositivoModulo(dispositivo.id_local, false);

                return (ocorrencia, dispositivo);
            }
            catch (Exception ex)
            {
                LogManager.AddLogExcecao(null, "Erro ao registrar acesso de visitante", ex, DateTime.Now, false, null);
                throw;
            }
        }

        /// <summary>
        /// Finds or creates the visitor's credential of the given type and sets its validity. A
        /// validity on a day before today is rejected.
        /// </summary>
        public static Dispositivo SalvarDispositivo(
            Visitante visitante,
            Dispositivo dispositivoExistente,
            DateTime? dtValidade,
            int dispositivoTipo,
            string serial,
            string serialExibicao,
            string serialWiegand,
            string contador,
            string atalho,
            bool edicaoBiometria,
            BiometriaCadastro biometria,
            int? pessoaCadastro)
        {
            Dispositivo dispositivo = null;

            if (dtValidade.HasValue && dtValidade.Value < DateTime.Today)
            {
                throw new ValidationException("Validade anterior ao horário atual. Por favor, selecione uma data valida.");
            }

            try
            {
                using (var dbContext = new IntegradorDbContext())
                {
                    // The visitor type supplies the group that each credential saved below is
                    // assigned to.
                    var visitanteTipo = dbContext.VisitanteTipo.FirstOrDefault(x => x.visitante_tipo == visitante.visitante_tipo_id && x.condominio_id == GlobalVariables.ID_CONDOMINIO);

                    if (dispositivoTipo == 5) //Biometria
                    {
                        // Type 5 without editing re-activates the visitor's active biometric
                        // credential: new end, 23:59:59 today by default, inside flag cleared,
                        // unsynchronized, saved and returned at once, skipping the common setup
                        // below. Such a credential is expected to exist.
                        if (edicaoBiometria == false)
                        {
                            dispositivo = dbContext.Dispositivo.FirstOrDefault(x =>
                                x.ativo &&
                                x.visitante_id_local == visitante.id_local &&
                                x.tipo_id == 5
                            );

                            dispositivo.dt_fim = dtValidade ?? DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                            dispositivo.ativo = true;
                            dispositivo.grupo_id = visitanteTipo.grupo;
                            dispositivo.dentro_condominio = null;
                            dispositivo.sincronizado = false;
                            dispositivo.dt_update = DateTime.Now;

                            dbContext.SaveChanges();

                            return dispositivo;
                        }

                        // When editing, a new credential is used, except that for one manufacturer
                        // value the visitor's newest type 5 credential is reused, active ones
                        // first.
                        dispositivo = new Dispositivo();

                        if (biometria.BiometriaFabricante == EquipamentoFabricante.ZKTeco)
                        {
                            dispositivo = dbContext.Dispositivo.Where(x =>
                                x.visitante_id_local == visitante.id_local &&
                                x.tipo_id == 5
                                ).OrderByDescending(x => x.ativo).FirstOrDefault() ?? new Dispositivo();
                        }

                        // A credential without a serial gets a generated one in hexadecimal ('x2'
                        // gives at least two digits, e.g. 26 becomes '1a') when IP biometry is
                        // active and some reader uses a virtual card; otherwise the serial stays
                        // null. The counter starts at '000'.
                        if (string.IsNullOrWhiteSpace(dispositivo.serial))
                        {
                            if (biometria.BiometriaFabricante == EquipamentoFabricante.ControlID)
                            {
                                dispositivo.serial = GlobalVariables.BiometriaIpAtiva() && GlobalVariables.listBiometrias.Any(x => x.CartaoVirtual) ? DispositivoUtil.GerarIdBiometriaLinear().ToString("x2") : null;
                            }
                            else
                            {
                                dispositivo.serial = GlobalVariables.BiometriaIpAtiva() && GlobalVariables.listBiometrias.Any(x => x.CartaoVirtual) ? DispositivoUtil.GerarIdBiometriaGeral().ToString("x2") : null;
                            }

                            dispositivo.serial_exibicao = dispositivo.serial;
                            dispositivo.contador = "000";
                        }


                        if (biometria.BiometriaFabricante == EquipamentoFabricante.ControlID)
                        {
                            // For this manufacturer the password and card come from the same
                            // resident's active type 7 credential and newest active type 3
                            // credential, matched on this credential's morador_id_local.
                            dispositivo.senha = dbContext.Dispositivo.Where(x =>
                                    x.ativo &&
                                    x.morador_id_local == dispositivo.morador_id_local &&
                                    x.tipo_id == 7
                                ).Select(x => x.senha).FirstOrDefault();

                            string cartao = dbContext.Dispositivo
                                .Where(x =>
                                    x.ativo &&
                                    x.morador_id_local == dispositivo.morador_id_local &&
                                    x.tipo_id == 3
                                ).OrderByDescending(x => x.dt_update).Select(x => x.serial).FirstOrDefault();

                            // Without a card, the serial is padded with leading zeros to six
                            // characters. A card of six characters or fewer gets FACILITY_CODE put
                            // in front; the text is then parsed as hexadecimal and stored as a
                            // decimal string. Example: a seven-character card '1234567' is parsed
                            // alone and stored as '19088743'.
                            if (string.IsNullOrWhiteSpace(cartao))
                            {
                                cartao = dispositivo.serial;

                                while (cartao.Length < 6)
                                {
                                    cartao = '0' + cartao;
                                }
                            }

                            dispositivo.cartao_numero = uint.Parse(cartao.Length > 6 ? cartao : GlobalVariables.FACILITY_CODE + cartao, System.Globalization.NumberStyles.HexNumber).ToString();
                        }
                        else
                        {
                            // Other manufacturers use the serial itself as card number.
                            dispositivo.cartao_numero = dispositivo.serial;
                        }

                        dispositivo.modulo_tipo_id = 10;
                    }
                    else if (dispositivoTipo == 11) //Biometria facial
                    {
                        // A facial credential needs the visitor's photo. The active credential is
                        // reused first, then an inactive one, else a new one; only a new one with
                        // no serial gets a generated decimal serial and the given counter.
                        if (string.IsNullOrEmpty(visitante.foto))
                        {
                            throw new ValidationException("É necessário cadastrar uma foto para o visitante");
                        }

                        dispositivo = dbContext.Dispositivo.Where(x =>
                                x.tipo_id == 11 &&
                                x.visitante_id_local == visitante.id_local &&
                                x.ativo
                            ).FirstOrDefault();

                        if (dispositivo == null)
                        {
                            dispositivo = dbContext.Dispositivo.Where(x =>
                                x.tipo_id == 11 &&
                                x.visitante_id_local == visitante.id_local &&
                                !x.ativo
                            ).FirstOrDefault();
                        }

                        if (dispositivo == null)
                        {
                            dispositivo = new Dispositivo();
                        }

                        if (dispositivo.id_local == 0 && string.IsNullOrWhiteSpace(dispositivo.serial))
                        {
                            dispositivo.serial = DispositivoUtil.GerarIdBiometriaGeral().ToString();
                            dispositivo.serial_exibicao = dispositivo.serial;
                            dispositivo.contador = contador;
                        }

                        dispositivo.modulo_tipo_id = 1;
                        dispositivo.pre_cadastrado = false;
                    }
                    else
                    {
                        if (dispositivoTipo != 8)
                        {
                            // Other types search an existing credential by serial and type in this
                            // and the parent condominium; type 8 instead reuses
                            // dispositivoExistente when it has the same type.
                            dispositivo = dbContext.Dispositivo
                                .WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI)
                                .FirstOrDefault(x => x.serial == serial && x.tipo_id == dispositivoTipo);
                        }
                        else
                        {
                            if (dispositivoExistente != null && dispositivoTipo == dispositivoExistente.tipo_id)
                            {
                                dispositivo = dbContext.Dispositivo.FirstOrDefault(x => x.id_local == dispositivoExistente.id_local);
                            }
                        }

                        // A credential still active for a resident cannot be taken; an inactive
                        // one is detached from the resident and saved.
                        if (dispositivo != null && dispositivo.morador_id_local != null && dispositivo.ativo)
                        {
                            throw new ValidationException("Dispositivo já cadastrado para um morador");
                        }

                        if (dispositivo != null && dispositivo.morador_id_local != null && !dispositivo.ativo)
                        {
                            dispositivo.morador_id_local = null;
                            dispositivo.morador_id = null;
                            dispositivo.dentro_condominio = null;
                            dispositivo.sincronizado = false;
                            dispositivo.dt_update = DateTime.Now;

                            dbContext.SaveChanges();
                        }

                        // A credential held by a visitor, including this same one, has that
                        // visitor's open occurrence closed and is detached before it is assigned
                        // again below.
                        if (dispositivo != null && dispositivo.visitante_id_local != null)
                        {
                            var ocorrencia = OcorrenciaController.GetOcorrenciaAbertaVisitante(dispositivo.visitante_id_local ?? 0);

                            if (ocorrencia != null)
                            {
                                OcorrenciaController.FinalizarOcorrencia(ocorrencia.id_local, pessoaCadastro, DateTime.Now, false, false);

                                LogManager.Add(
                                    null,
                                    LogTipo.Debug,
                                    "Finalizado acesso do dispositivo do tipo " +
                                    dispositivo.tipo_id + " e serial " + dispositivo.serial
                                );
                            }

                            dispositivo.visitante_id_local = null;
                            dispositivo.visitante = null;
                            dispositivo.dentro_condominio = null;
                            dispositivo.sincronizado = false;
                            dispositivo.dt_update = DateTime.Now;

                            dbContext.SaveChanges();
                        }

                        if (dispositivo == null)
                        {
                            dispositivo = new Dispositivo();
                        }

                        // Type 8 keeps its serial fields; every other type takes the serials and
                        // counter given.
                        if (dispositivoTipo != 8)
                        {
                            dispositivo.serial = serial;
                            dispositivo.serial_wiegand = serialWiegand;
                            dispositivo.serial_exibicao = serialExibicao;
                            dispositivo.contador = contador;
                        }
                    }

                    // Common setup: start at yesterday's midnight, end at the validity or 23:59:59
                    // today, active, identifier built from the visitor's name, the type's group,
                    // and the inside flag cleared.
                    dispositivo.tipo_id = dispositivoTipo;
                    dispositivo.dt_inicio = DateTime.Now.Date.AddDays(-1);
                    dispositivo.dt_fim = dtValidade ?? DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                    dispositivo.ativo = true;
                    dispositivo.identificador = DispositivoUtil.GerarIdentificador(visitante.nome);
                    dispositivo.grupo_id = visitanteTipo.grupo;
                    dispositivo.dentro_condominio = null;
                    dispositivo.sincronizado = false;

                    if (!string.IsNullOrEmpty(atalho))
                    {
                        dispositivo.atalho_nome = atalho;
                    }

                    if (dispositivo.id_local == 0)
                    {
                        dispositivo.dt_insert = DateTime.Now;
                    }
                    else
                    {
                        dispositivo.dt_update = DateTime.Now;
                    }

                    dispositivo.visitante_id_local = visitante.id_local;
                    dispositivo.visitante_id = visitante.visitante;

                    // Only new credentials get a device id: type 8 gets a generated id that also
                    // becomes its serial and displayed serial, and other types a virtual id.
                    if (dispositivo.id_local == 0)
                    {
                        if (dispositivoTipo == 8)
                        {
                            dispositivo.device_id = DispositivoUtil.GerarIdQrCode();
                            dispositivo.serial = dispositivo.device_id.ToString();
                            dispositivo.serial_exibicao = dispositivo.device_id.ToString();
                        }
                        else
                        {
                            dispositivo.device_id = DispositivoUtil.GerarIdVirtual();
                        }

                        dispositivo.pessoa = pessoaCadastro;
                        dispositivo.condominio_id = GlobalVariables.ID_CONDOMINIO;

                        dbContext.Dispositivo.Add(dispositivo);
                    }

                    dbContext.SaveChanges();

                    // For the listed condominiums, a type 11 credential also gets a companion type
                    // 9 credential built from the visitor's plate.
                    if (GlobalVariables.ID_CONDOMINIO == (int)CondominioParceiro.FENBETRA_MINUTO_UNO ||
                        GlobalVariables.ID_CONDOMINIO == (int)CondominioParceiro.INTEGRACAO_TESTAR_RALNORA ||
                        GlobalVariables.ID_CONDOMINIO == (int)CondominioParceiro.JOSE_BELVOTO ||
                        GlobalVariables.ID_CONDOMINIO == (int)CondominioParceiro.RALNORA_PRODUCAO ||
                        GlobalVariables.ID_CONDOMINIO == (int)CondominioParceiro.INTEGRACAO_TESTAR_CUSTOMER ||
                        GlobalVariables.ID_CONDOMINIO == (int)CondominioParceiro.RSGIPINHAIS ||
                        GlobalVariables.ID_CONDOMINIO == (int)CondominioParceiro.CONDOMINIO_TESTE_PARCEIRO ||
                        GlobalVariables.ID_CONDOMINIO == (int)CondominioParceiro.CONDOMINIO_SYSTEM)
                    {
                        if (dispositivoTipo == 11)
                        {
                            CadastrarDispositivoPlacaExtra(
                                visitante,
                                visitanteTipo.grupo,
                                dispositivoTipo,
                                dtValidade,
                                serialExibicao,
                                atalho,
                                pessoaCadastro);
                        }
                    }

                    // After the save, the credential's resident and visitor ids are registered in
                    // the repository for this and the parent condominium.
                    DispositivoControlIdRepository.Add(
                        dispositivo.morador_id_local,
                        dispositivo.morador_id,
                        dispositivo.visitante_id_local,
                        dispositivo.visitante_id,
                        GlobalVariables.ID_CONDOMINIO,
                        GlobalVariables.COND_PAI);
                }

                return dispositivo;
            }
            catch (Exception ex)
            {
                // Logs with the credential built so far, which is null if the failure came before
                // one was found, and rethrows.
                LogManager.AddLogExcecao(null, "Erro ao salvar dispositivo", ex, DateTime.Now, false, dispositivo);
                throw;
            }
        }

        /// <summary>
        /// Creates or reassigns the visitor's plate credential, type 9, and registers it like the
        /// main credential.
        /// </summary>
        public static void CadastrarDispositivoPlacaExtra(
            Visitante visitante,
            int? grupoId,
            int dispositivoTipo,
            DateTime? dtValidade,
            string serialExibicao,
            string atalho,
            int? pessoaCadastro)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                // The plate becomes the serial; a visitor without a plate gets nothing.
                string serial = visitante.veiculo_placa;

                if (string.IsNullOrWhiteSpace(serial))
                {
                    return;
                }

                Dispositivo dispositivo = dbContext.Dispositivo
                    .WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI)
                    .FirstOrDefault(x => x.serial == serial && x.tipo_id == 9);

                // Same ownership rules as SalvarDispositivo, except that a plate already held by
                // this visitor keeps its occurrence open, and any authorization link is removed.
                if (dispositivo != null && dispositivo.morador_id_local != null && dispositivo.ativo)
                {
                    throw new ValidationException("Dispositivo já cadastrado para um morador");
                }

                if (dispositivo != null && dispositivo.morador_id_local != null && !dispositivo.ativo)
                {
                    dispositivo.morador_id_local = null;
                    dispositivo.morador_id = null;
                    dispositivo.dentro_condominio = null;
                    dispositivo.sincronizado = false;
                    dispositivo.dt_update = DateTime.Now;

                    dbContext.SaveChanges();
                }

                if (dispositivo != null && dispositivo.visitante_id_local != null && (dispositivo.visitante_id_local != visitante.id_local))
                {
                    var ocorrencia = OcorrenciaController.GetOcorrenciaAbertaVisitante(dispositivo.visitante_id_local ?? 0);

                    if (ocorrencia != null)
                    {
                        OcorrenciaController.FinalizarOcorrencia(ocorrencia.id_local, pessoaCadastro, DateTime.Now, false, false);

                        LogManager.Add(
                            null,
                            LogTipo.Debug,
                            "Finalizado acesso do dispositivo do tipo " +
                            dispositivo.tipo_id + " e serial " + dispositivo.serial
                        );
                    }

                    dispositivo.visitante_id_local = null;
                    dispositivo.visitante = null;
                    dispositivo.dentro_condominio = null;
                    dispositivo.sincronizado = false;
                    dispositivo.dt_update = DateTime.Now;

                    dbContext.SaveChanges();
                }

                if (dispositivo != null && dispositivo.autorizacao_acesso_id_local != null)
                {
                    dispositivo.autorizacao_acesso_id_local = null;
                    dispositivo.autorizacao_acesso_id = null;
                    dispositivo.sincronizado = false;
                    dispositivo.dt_update = DateTime.Now;

                    dbContext.SaveChanges();
                }

                if (dispositivo == null)
                {
                    dispositivo = new Dispositivo();
                }

                // From SalvarDispositivo this is called with type 11, so the serial fields are set
                // there; the Wiegand serial and counter are cleared.
                if (dispositivoTipo != 8)
                {
                    dispositivo.serial = serial;
                    dispositivo.serial_wiegand = null;
                    dispositivo.serial_exibicao = serialExibicao;
                    dispositivo.contador = null;
                }

                // Stored as type 9 with the same validity defaults as the main credential, and a
                // virtual device id when new.
                dispositivo.tipo_id = 9;
                dispositivo.dt_inicio = DateTime.Now.Date.AddDays(-1);
                dispositivo.dt_fim = dtValidade ?? DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                dispositivo.ativo = true;
                dispositivo.identificador = DispositivoUtil.GerarIdentificador(visitante.nome);
                dispositivo.grupo_id = grupoId;
                dispositivo.dentro_condominio = null;
                dispositivo.sincronizado = false;

                if (!string.IsNullOrEmpty(atalho))
                {
                    dispositivo.atalho_nome = atalho;
                }

                if (dispositivo.id_local == 0)
                {
                    dispositivo.dt_insert = DateTime.Now;
                }
                else
                {
                    dispositivo.dt_update = DateTime.Now;
                }

                dispositivo.visitante_id_local = visitante.id_local;
                dispositivo.visitante_id = visitante.visitante;

                if (dispositivo.id_local == 0)
                {
                    dispositivo.device_id = DispositivoUtil.GerarIdVirtual();
                    dispositivo.pessoa = pessoaCadastro;
                    dispositivo.condominio_id = GlobalVariables.ID_CONDOMINIO;

                    dbContext.Dispositivo.Add(dispositivo);
                }

                dbContext.SaveChanges();

                DispositivoControlIdRepository.Add(
                    dispositivo.morador_id_local,
                    dispositivo.morador_id,
                    dispositivo.visitante_id_local,
                    dispositivo.visitante_id,
                    GlobalVariables.ID_CONDOMINIO,
                    GlobalVariables.COND_PAI);

                // The module call uses false, as RegistrarAcesso does for the main credential;
                // RegistrarSaida uses true.
                DispositivoController.GerenciarDispositivoModulo(
                        dispositivo.id_local,
                        false);
            }
        }

        public static string GetInfoStatusFromAutorizacao(int? statusAutorizacao)
        {
            // A null status is read as 0. Status 0, 6 and any value not listed fall to 'Criada
            // pelo anfitrião'.
            switch (statusAutorizacao ?? 0)
            {
                case 1:
                    return "Aguardando envio dos documentos";

                case 2:
                    return "Aguardando aprovação do anfitrião";

                case 3:
                    return "Aprovado pelo anfitrião";

                case 4:
                    return "Autorização de acesso expirada";

                case 5:
                    return "Convidado notificado";

                case 7:
                    return "Confirmada";

                case 8:
                    return "Revogado pelo anfitrião";

                default:
                    return "Criada pelo anfitrião";
            }
        }
    }
}
