/*
 * Attaches a destination (area, condominium, unit or resident) to an existing visitor, or, in
 * consultation mode, only shows invitation counts for an area. The constructor loads the reference
 * unit into the shared `unidade` field and fills the type combo. A search result is stored in
 * `destinoSelecionado`, which drives the reloaded type list, the preset end date and the
 * visibility of the contacts button. Type and date changes recompute validity and call
 * MostrarConvitesDisponives, which lists the area's current invitations and resizes the window.
 * Registration runs field validation, the area limit check and duplicate checks before
 * VisitanteController.RegistrarAcesso, and messages fade out through TratarMensagem.
 */
using Integrador.Controller;
using Integrador.Utility;
using Integrador.View.Control;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Support;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Combo = Integrador.Utility.Combo;

namespace Integrador.View
{
    /// <summary>
    /// Lógica interna para NovaVisita.xaml
    /// </summary>
    public partial class NovaVisita : Window
    {
        /// <summary>
        /// Search item chosen by the user; null until a choice is made. Which of its ids is set
        /// (AreaId, CondominioId, UnidadeId, MoradorIdLocal) decides the destination kind at
        /// registration and whether invitation counts are computed.
        /// </summary>
        ControleBusca.ItenBusca destinoSelecionado;
        /// <summary>
        /// Selected visitor type id, rewritten from the combo by several handlers and read by the
        /// info popup on mouse enter.
        /// </summary>
        int tipoVisitante;
        /// <summary>
        /// Consultation mode: only areas are searchable, the authorized-by field is disabled and
        /// the register button is hidden whenever a type is chosen.
        /// </summary>
        bool consulta_numero_convites;
        /// <summary>
        /// Passed to the type info popup helper and stopped when the window closes, so it does not
        /// keep firing after the window is gone.
        /// </summary>
        DispatcherTimer timerPopUp = new DispatcherTimer();
        /// <summary>
        /// Reference unit loaded once in the constructor. When null, reservation lookup, area limit
        /// checks and invitation counts are all skipped, and registration sends a null unit id.
        /// </summary>
        public Unidade unidade;

        public VisitanteDestino VisitanteDestino { get; set; }
        public Visitante Visitante { get; set; }
        public NovaVisita(Visitante visitante, bool consulta_convite, int? tipoVisitanteReferencia = null, int? unidadeReferencia = null)
        {
            InitializeComponent();

            CloseButton.Click += (s, e) => Close();
            this.Closed += (s, e) => { timerPopUp.Stop(); };

            Visitante = visitante;

            consulta_numero_convites = consulta_convite;

            using (IntegradorDbContext db = new IntegradorDbContext())
            {
                // unidadeReferencia takes precedence over the visitor's last visited unit. For
                // example, with unidadeReferencia = 12 unit 12 is loaded even if the last visit
                // went elsewhere.
                unidade = db.Unidade.FirstOrDefault(x => x.unidade == (unidadeReferencia ?? visitante.ultima_visita_unidade_id));

                if (unidade != null)
                    tbDestinoAtual.Text = $"{Util.PrimeiraEmMaiusculo(unidade.bloco.nome)} - {Util.PrimeiraEmMaiusculo(unidade.nome)}";
                else
                {
                    // Fallback when no unit matches: only the last visited condominium's name is
                    // shown, and `unidade` stays null, which disables every unit-dependent feature
                    // below.
                    Condominio condominio = db.Condominio.FirstOrDefault(x => x.condominio == visitante.ultima_visita_condominio_id);

                    if (condominio != null)
                    {
                        tbDestinoAtual.Text = $"{condominio.nome}";
                    }
                }
            }

            // Consultation mode restricts the search to areas. Normal mode also loads residents,
            // units and condominiums as possible destinations.
            if (consulta_numero_convites)
            {
                TbTituloAppBar.Text = "Consultar número de convites por unidade";
                tbPesquisa.CarregarArea = true;
                tbAutorizadoPor.IsEnabled = false;
            }
            else
            {
                TbTituloAppBar.Text = $"Adicionar destino para {visitante?.nome}";
                tbPesquisa.CarregarArea = true;
                tbPesquisa.CarregarMorador = true;
                tbPesquisa.CarregarUnidade = true;
                tbPesquisa.CarregarCondominio = true;
                tbAutorizadoPor.IsEnabled = true;
            }


            // The blank first entry means SelectedIndex 0 is "no type". ValidarCampos and the
            // selection handler both treat index 0 or less as unselected.
            Combo.CarregarTipoVisitante(ref cbTipoVisitante, blankValue: true);
            dtValidadeIni.SelectedDate = DateTime.Now;

            // The reference type wins over the visitor's stored type. It is selected only if the
            // loaded list contains it; for example, a reference id 3 that is missing from the list
            // leaves the combo blank.
            if (tipoVisitanteReferencia != null || Visitante?.visitante_tipo_id != null)
            {
                var id = Convert.ToInt32(tipoVisitanteReferencia ?? Visitante?.visitante_tipo_id);

                if (cbTipoVisitante.Items.Cast<ComboValues>().Any(x => x.id == id))
                {
                    cbTipoVisitante.SelectedValue = id;
                }
            }


            // The worker task hands the focus call back to the UI dispatcher, so it runs only when
            // the UI thread returns to its message loop after the constructor finishes.
            Task.Factory.StartNew(() =>
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    tbPesquisa.Focus();
                });
              
            });
        }

        /// <summary>
        /// Steps run in this order: field validation, reservation lookup, area limit check, and for
        /// areas two duplicate checks. Then the destination kind is chosen, the access is
        /// registered, success is shown and the counts are refreshed. Each failing step shows a
        /// message and returns before anything is written.
        /// </summary>
        private void btRegistrarVisita_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidarCampos())
                return;
            using (IntegradorDbContext db = new IntegradorDbContext())
            {
                // Non-null only for an area destination with a known unit; see GetReserva.
                int? reserva = GetReserva();

                string listaLimite = ValidarLimiteArea();

                int convitesPermitidos;
                // A null or empty result, an integer, or "ilimitado" in any letter case lets
                // registration go on; any other text is treated as an error message. For example,
                // "5" proceeds and "Ilimitado" proceeds. "0" also proceeds here, because it parses
                // as an integer.
                if (!string.IsNullOrEmpty(listaLimite) && !int.TryParse(listaLimite, out convitesPermitidos) && listaLimite.ToLower() != "ilimitado")
                {
                    TratarMensagem(true, listaLimite, true);
                    return;
                }

                int? unidadeid = null;
                
                VisitanteHelper.BuscaDestinoItem buscaDestinoItem;
                
                // The unit id is sent only for area destinations; for every other kind it stays
                // null.
                if (destinoSelecionado.AreaId != null && unidade != null)
                    unidadeid = unidade.unidade;

                if (destinoSelecionado.AreaId != null)
                {
                    // This uses unidadeid, which stays null when no unit was set in the
                    // constructor.
                    var convidadosJaAutorizadosArea = VisitanteHelper.GetConvidadosDentroDaArea((int)destinoSelecionado.AreaId, int.Parse(cbTipoVisitante.SelectedValue.ToString()), unidade_id: unidadeid);

                    // First duplicate check: the same visitor (by id_local) has an authorization
                    // active right now. That means it started at or before now and is either
                    // open-ended or ends at or after now.
                    if (convidadosJaAutorizadosArea.Any(x => x.id_local == Visitante.id_local && x.dt_inicio <= DateTime.Now && (x.dt_fim == null || x.dt_fim >= DateTime.Now)))
                    {
                        // The row to highlight is looked up in lvHistorico. That list holds only
                        // the entries that MostrarConvitesDisponives kept for the current period,
                        // so a match may be absent; in that case only the message is shown.
                        var selecionado = lvHistorico.Items.Cast<VisitanteHelper.ConvidadoArea>().FirstOrDefault(x => x.id_local == Visitante.id_local && x.dt_inicio <= DateTime.Now && (x.dt_fim == null || x.dt_fim >= DateTime.Now));
                        if (selecionado != null)
                        {
                            DestacarItem(lvHistorico, selecionado);
                        }

                        TratarMensagem(true, "Visitante já cadastrado no período", true);
                        return;
                    }

                    // Verifica se nas autorizações existe alguma que esteja ativa
                    if (convidadosJaAutorizadosArea.Any(x => x.visitante_destino_id_local == null && x.documento == Visitante.documento && x.documento_tipo == Visitante.documento_tipo))
                    {
                        // This second check matches by document type and number, not by id, among
                        // entries without visitante_destino_id_local. btRemoveDestino_click treats
                        // entries without that id as invitations issued by the resident.
                        var selecionado = lvHistorico.Items.Cast<VisitanteHelper.ConvidadoArea>().FirstOrDefault(x => x.visitante_destino_id_local == null && x.documento == Visitante.documento && x.documento_tipo == Visitante.documento_tipo);

                        if (selecionado != null)
                        {
                            DestacarItem(lvHistorico, selecionado);
                        }

                        TratarMensagem(true, "Visitante já possui uma autorização ativa com convite", true);
                        return;
                    }
                }

                // The destination kind is chosen by priority: area, then condominium, unit,
                // resident. For example, an item with both AreaId and UnidadeId registers as AREA.
                // An item with none of them set returns silently, with no message.
                buscaDestinoItem = new VisitanteHelper.BuscaDestinoItem();

                if (destinoSelecionado.AreaId != null)
                {
                    buscaDestinoItem.Tipo = VisitanteHelper.BuscaTipo.AREA;
                    buscaDestinoItem.Id = (int)destinoSelecionado.AreaId;
                }
                else if (destinoSelecionado.CondominioId != null)
                {
                    buscaDestinoItem.Tipo = VisitanteHelper.BuscaTipo.CONDOMINIO;
                    buscaDestinoItem.Id = (int)destinoSelecionado.CondominioId;
                }
                else if (destinoSelecionado.UnidadeId != null)
                {
                    buscaDestinoItem.Tipo = VisitanteHelper.BuscaTipo.UNIDADE;
                    buscaDestinoItem.Id = (int)destinoSelecionado.UnidadeId;
                }
                else if (destinoSelecionado.MoradorIdLocal != null)
                {
                    buscaDestinoItem.Tipo = VisitanteHelper.BuscaTipo.MORADOR;
                    buscaDestinoItem.Id = (int)destinoSelecionado.MoradorIdLocal;
                }
                else
                {
                    return;
                }

                // The date casts rely on ValidarCampos having rejected empty dates. unidadeid is
                // the last positional argument, so the order of arguments matters here.
                VisitanteController.RegistrarAcesso(
                    visitanteIdLocal: Visitante.id_local,
                    visitante_tipo_id: int.Parse(cbTipoVisitante.SelectedValue.ToString()),
                    buscaDestinoItem,
                    autorizadoPor: tbAutorizadoPor.Text,
                    dtIni: (DateTime)dtValidadeIni.SelectedDate,
                    dtFim: (DateTime)dtValidade.SelectedDate,
                    reservaId: reserva,
                    pessoaCadastro: GlobalVariables.PessoaLogada?.pessoa,
                    areaId: null,
                    unidadeid
                    );

                TratarMensagem(true, "Destino adicionado com sucesso!", false);

                // Refreshing the list after a successful registration makes the new invitation
                // count immediately against the area's limit.
                MostrarConvitesDisponives();
            }

        }
       
        /// <summary>
        /// Red warning styling or green check styling, taken from application resources. Showing a
        /// message starts a three-second hide. Calling with visivel false collapses the panel,
        /// while the timed hide sets it to Hidden, which keeps its layout space.
        /// </summary>
        private void TratarMensagem(bool visivel, string texto, bool erro)
        {
            tbMensagemErro.Text = texto;

            if (erro)
            {
                tbIconeMsg.Foreground = (Brush)Application.Current.Resources["CorVermelhoPadrao"];
                tbMensagemErro.Foreground = (Brush)Application.Current.Resources["CorVermelhoPadrao"];
                tbIconeMsg.Text = "warning";
            }
            else
            {
                tbIconeMsg.Foreground = (Brush)Application.Current.Resources["CorVerdePadrao"];
                tbMensagemErro.Foreground = (Brush)Application.Current.Resources["CorVerdePadrao"];
                tbIconeMsg.Text = "check_circle";
            }

            if (visivel)
            {
                spMensagemErro.Visibility = Visibility.Visible;
                HideMessageAfterDelay();
            }
            else
            {
                spMensagemErro.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Version counter for shown messages. For example, message A at 0 s gets 1 and message B
        /// at 2 s gets 2. At 3 s A's delay sees 2, not 1, and does nothing; B is hidden at 5 s.
        /// </summary>
        private int mensagemVersao;

        /// <summary>
        /// Not awaited by the caller. Each message starts its own timer, and only the timer of
        /// the latest message hides it.
        /// </summary>
        private async Task HideMessageAfterDelay()
        {
            int versao = ++mensagemVersao;
            // Awaited from the UI thread, so the continuation returns to the WPF dispatcher and
            // may set Visibility directly.
            await Task.Delay(3000);
            if (versao == mensagemVersao)
                spMensagemErro.Visibility = Visibility.Hidden;
        }

        private void TextBlock_MouseEnter(object sender, MouseEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                // Uses the last stored tipoVisitante, which is 0 if no type was chosen since the
                // window opened.
                VisitanteHelper.GerarMsgVisitanteTipo(tipoVisitante, tbInfoTipo, infoIcon, PopInfo, timerPopUp, 5);
            });
        }
        private void TextBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            PopInfo.IsOpen = false;
        }

        /// <summary>
        /// Contacts exist only for unit destinations. GetRetornoControleBusca shows the button only
        /// when neither a condominium nor an area is set, and this handler additionally requires
        /// UnidadeId.
        /// </summary>
        private void BtContatos_Click(object sender, RoutedEventArgs e)
        {
            if (destinoSelecionado == null || destinoSelecionado.UnidadeId == null)
                return;

            ListaContatos listaContatos = new ListaContatos(destinoSelecionado.UnidadeId.Value)
            {
                Owner = this
            };

            // Choosing a contact in the modal dialog copies that person's name into the
            // authorized-by field.
            listaContatos.AtribuiContato += (string pessoaNome) =>
            {
                tbAutorizadoPor.Text = pessoaNome;
            };
            listaContatos.ShowDialog();
        }

        private void CbTipoVisitante_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The blank entry hides the info icon and returns early, so the invitation counts are
            // not refreshed in this case.
            if (cbTipoVisitante.SelectedIndex <= 0)
            {
                infoIcon.Visibility = Visibility.Collapsed;
                return;
            }
            else
            {
                infoIcon.Visibility = Visibility.Visible;
            }

            using (IntegradorDbContext db = new IntegradorDbContext())
            {
                // Reads the type from the newly added item, not from SelectedValue.
                tipoVisitante = Combo.GetNewSelectedValue(e.AddedItems);

                var visitanteApoDoTipo = db.VisitanteTipo.FirstOrDefault(x => x.visitante_tipo == tipoVisitante && x.condominio_id == GlobalVariables.ID_CONDOMINIO);

                // Type-based validity is applied only when the destination is not an area. For
                // areas the end date comes from the area's reservation period in
                // GetRetornoControleBusca.
                if (destinoSelecionado?.AreaId == null)
                {
                    VisitanteHelper.DefinirValidade(FindResource("tbStyleDisable") as Style, ref dtValidade, visitanteApoDoTipo, null);
                }

                // Permissao Pausar Visitante
                if (Visitante != null && Visitante.ult_visita_finalizada == true)
                {
                    // When the previous type does not exist for this condominium, the check is
                    // skipped. Profiles are comma-separated integers, and a non-numeric entry
                    // throws in int.Parse.
                    var tipoVisitantePreenchido = db.VisitanteTipo.FirstOrDefault(x => x.visitante_tipo == Visitante.visitante_tipo_id && x.condominio_id == GlobalVariables.ID_CONDOMINIO);

                    if (tipoVisitantePreenchido != null && !string.IsNullOrWhiteSpace(tipoVisitantePreenchido.perfil) && GlobalVariables.PessoaLogada != null)
                    {
                        // Example: perfil "2,5" yields 2 and 5. A logged-in user at level 5 passes
                        // this check; at level 4 the button's visibility is left unchanged.
                        IEnumerable<int?> perfis = tipoVisitantePreenchido.perfil.Split(',').Select(x => (int?)int.Parse(x));
                        if (perfis.Contains(GlobalVariables.PessoaLogada?.nivel))
                        {
                            // The previous type allowed this user. If the newly chosen type lists
                            // profiles and the user's level is not among them, the register button
                            // is hidden and the counts are refreshed before returning. A new type
                            // with no profile list makes the button visible again.
                            if (!string.IsNullOrWhiteSpace(visitanteApoDoTipo.perfil) && GlobalVariables.PessoaLogada != null)
                            {
                                IEnumerable<int?> perfisVisitanteSelecionado = visitanteApoDoTipo.perfil.Split(',').Select(x => (int?)int.Parse(x));

                                if (!perfisVisitanteSelecionado.Contains(GlobalVariables.PessoaLogada?.nivel))
                                {
                                    btRegistrarVisita.Visibility = Visibility.Collapsed;
                                    MostrarConvitesDisponives();
                                    return;
                                }
                            }

                            btRegistrarVisita.Visibility = Visibility.Visible;
                        }
                    }
                }


                // Consultation mode overrides the profile logic above and always hides the
                // register button.
                if (consulta_numero_convites)
                {
                    btRegistrarVisita.Visibility = Visibility.Collapsed;
                }
            }
            MostrarConvitesDisponives();
        }

        /// <summary>
        /// Checks run in order, and the first failure shows its message and returns false.
        /// Validation.Validate can stop earlier without a message being set here.
        /// </summary>
        private bool ValidarCampos()
        {
            System.Windows.Controls.Control[] comboBoxes = { cbTipoVisitante };

            if (!Validation.Validate(ref comboBoxes))
                return false;

            if (destinoSelecionado == null)
            {
                TratarMensagem(true, "Selecione o destino", true);
                return false;
            }

            if (cbTipoVisitante.SelectedItem == null || cbTipoVisitante.SelectedIndex <= 0)
            {
                TratarMensagem(true, "Selecione o tipo de visitante", true);
                return false;
            }

            DateTime? validadeInicial = dtValidadeIni.SelectedDate;
            DateTime? validade = dtValidade.SelectedDate;

            if (!validadeInicial.HasValue)
            {
                TratarMensagem(true, "Selecione a data de início", true);
                return false;
            }

            if (!validade.HasValue)
            {
                TratarMensagem(true, "Selecione a data de término", true);
                return false;
            }

            // Equal start and end dates are accepted; only a start later than the end is rejected.
            if (validadeInicial > validade)
            {
                TratarMensagem(true, "A data de início não pode ser maior que a data de término", true);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns the helper's text (a number, "ilimitado" or an error message) for an area
        /// destination with a unit and a type, and null otherwise. Callers treat null as "no limit
        /// to enforce".
        /// </summary>
        private string ValidarLimiteArea()
        {
            if (destinoSelecionado?.AreaId != null && unidade != null && cbTipoVisitante.SelectedValue != null)
            {
                int? reserva = GetReserva();

                return VisitanteHelper.ValidarLimiteArea((int)destinoSelecionado.AreaId, reserva, int.Parse(cbTipoVisitante.SelectedValue.ToString()), unidade.unidade, dtValidade.SelectedDate.Value, dtInicio: dtValidadeIni.SelectedDate.Value);
            }

            return null;
        }

        private int? GetReserva()
        {
            int? reserva = null;

            // A reservation is inferred only for an area destination with a known unit; otherwise
            // the result is null.
            if (destinoSelecionado?.AreaId != null && unidade != null)
                reserva = AcessoController.InferirReserva((int)destinoSelecionado.AreaId)?.reserva;

            return reserva;
        }
        /// <summary>
        /// With ocultar set, the window shrinks to 335 and the list, its title, the separator and
        /// the spacing rows collapse. Otherwise the height grows by 42 per row from 435, capped at
        /// 688, and the window is recentred over its owner.
        /// </summary>
        private void AjustarTela(int LvRegistros, bool ocultar = false)
        {
            if (ocultar)
            {
                NovaVisitaWindow.Height = 335;
                lvHistorico.Visibility = Visibility.Collapsed;
                TbTituloConvites.Visibility = Visibility.Collapsed;
                separador.Visibility = Visibility.Collapsed;
                RowEspacamento1.Height = new GridLength(0);
                RowEspacamento2.Height = new GridLength(0);
            }
            else
            {
                // Example: 3 rows give 435 + 126 = 561. 7 rows give 729, which is capped to 688.
                int novaAltura = 435 + (LvRegistros * 42);
                if (novaAltura > 688)
                {
                    NovaVisitaWindow.Height = 688;
                }
                else
                {
                    NovaVisitaWindow.Height = novaAltura;
                }
                lvHistorico.Visibility = Visibility.Visible;
                TbTituloConvites.Visibility = Visibility.Visible;
                separador.Visibility = Visibility.Visible;
                RowEspacamento1.Height = new GridLength(15);
                RowEspacamento2.Height = new GridLength(15);
            }

            if (NovaVisitaWindow.Owner is Window owner)
            {
                // Centering formula: owner.Left + (owner width − window width) / 2, and the same
                // for top using the new height.
                double left = owner.Left + ((owner.Width - NovaVisitaWindow.Width) / 2);
                double top = owner.Top + ((owner.Height - NovaVisitaWindow.Height) / 2);
                NovaVisitaWindow.Left = left;
                NovaVisitaWindow.Top = top;
            }
        }
        /// <summary>
        /// Works only for an area destination with a unit and a selected type; otherwise the panel
        /// and list are hidden. The list is narrowed to the period governed by the area's
        /// reservation quota, in the priority order day, week, month, year.
        /// </summary>
        private void MostrarConvitesDisponives()
        {
            if (destinoSelecionado?.AreaId != null && unidade != null && cbTipoVisitante.SelectedValue != null)
            {
                using (IntegradorDbContext db = new IntegradorDbContext())
                {
                    gConvitesDisponiveis.Visibility = Visibility.Visible;

                    int.TryParse(cbTipoVisitante.SelectedValue.ToString(), out tipoVisitante);

                    int? unidadeId = (destinoSelecionado.AreaId != null && unidade != null) ? unidade.unidade : (int?)null;
                    var area = db.Area.FirstOrDefault(x => x.area == destinoSelecionado.AreaId);

                    var listaAutorizados = VisitanteHelper.GetConvidadosDentroDaArea((int)destinoSelecionado.AreaId, tipoVisitante, null, unidadeId);

                    // Falls back to today when no start date is chosen. The time part is dropped
                    // so the period boundaries start at midnight.
                    var DataValidadeIni = dtValidadeIni.SelectedDate?.Date ?? DateTime.Today;

                    if (area.qtd_reserva_dia > 0)
                    {
                        var inicio = DataValidadeIni;
                        var fim = DataValidadeIni.AddDays(1);
                        listaAutorizados = listaAutorizados.Where(x => x.dt_inicio.HasValue && x.dt_inicio.Value >= inicio && x.dt_inicio.Value < fim).ToList();
                    }
                    else if (area.qtd_reserva_semana > 0)
                    {
                        // Weeks start on Sunday, because DayOfWeek is 0 for Sunday. A Wednesday
                        // start (3) goes back 3 days, and the window ends at the next Sunday,
                        // excluded.
                        var inicioSemana = DataValidadeIni.AddDays(-(int)DataValidadeIni.DayOfWeek);
                        var fimSemana = inicioSemana.AddDays(7);
                        listaAutorizados = listaAutorizados.Where(x => x.dt_inicio.HasValue && x.dt_inicio.Value >= inicioSemana && x.dt_inicio.Value < fimSemana).ToList();
                    }
                    else if (area.qtd_reserva_mes > 0)
                    {
                        var inicioMes = new DateTime(DataValidadeIni.Year, DataValidadeIni.Month, 1);
                        var fimMes = inicioMes.AddMonths(1);
                        listaAutorizados = listaAutorizados.Where(x => x.dt_inicio.HasValue && x.dt_inicio.Value >= inicioMes && x.dt_inicio.Value < fimMes).ToList();
                    }
                    else if (area.qtd_reserva_ano > 0)
                    {
                        var inicioAno = new DateTime(DataValidadeIni.Year, 1, 1);
                        var fimAno = inicioAno.AddYears(1);
                        listaAutorizados = listaAutorizados.Where(x => x.dt_inicio.HasValue && x.dt_inicio.Value >= inicioAno && x.dt_inicio.Value < fimAno).ToList();
                    }

                    // Interpreted below as the number of invitations available, "ilimitado", or an
                    // error text.
                    string numeroTotalConvites = ValidarLimiteArea();

                    int limite = VisitanteHelper.GetLimiteArea((int)destinoSelecionado.AreaId);

                    lvHistorico.ItemsSource = listaAutorizados;

                    // The window height follows the number of listed invitations, and an empty
                    // list collapses the list area.
                    if (listaAutorizados.Count() > 0)
                    {
                        AjustarTela(listaAutorizados.Count());
                    }
                    else
                    {
                        AjustarTela(0, true);
                    }


                    // A unit whose tipo is 4 or more hides the counter panel. The list and window
                    // size set above remain as they are.
                    if (unidade == null || db.Unidade.Where(x => x.unidade == unidade.unidade).Select(x => x.tipo).FirstOrDefault() >= 4)
                    // Outros tipos de unidade que não tenham informação da quantidade de convites
                    {
                        gConvitesDisponiveis.Visibility = Visibility.Collapsed;
                        tbConvitesDisponiveis.Text = "";
                        tbConvitesUtilizados.Text = "";
                        tbConvitesDaArea.Text = "";
                        return;
                    }

                    // The three counters are: available (the helper's number), used (rows in the
                    // filtered list) and the area's limit.
                    if (int.TryParse(numeroTotalConvites, out int r))
                    {
                        tbConvitesDisponiveis.Text = numeroTotalConvites.ToString();
                        tbConvitesUtilizados.Text = listaAutorizados.Count().ToString();
                        tbConvitesDaArea.Text = limite.ToString();
                    }
                    else if (numeroTotalConvites?.ToLower() == "ilimitado")
                    {
                        tbConvitesDisponiveis.Text = "Ilimitado";
                        tbConvitesUtilizados.Text = listaAutorizados.Count().ToString();
                        tbConvitesDaArea.Text = limite.ToString();
                    }
                    else
                    {
                        // Any other non-empty text means no invitations are available, so the
                        // panel shows 0 and the text is displayed as an error.
                        tbConvitesDisponiveis.Text = "0";
                        tbConvitesUtilizados.Text = listaAutorizados.Count().ToString();
                        tbConvitesDaArea.Text = limite.ToString();
                        if (!string.IsNullOrEmpty(numeroTotalConvites))
                        {
                            TratarMensagem(true, numeroTotalConvites, true);
                        }
                    }
                }
            }
            else
            {
                gConvitesDisponiveis.Visibility = Visibility.Collapsed;
                AjustarTela(0, true);
            }
        }

        private void HandleDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Evitar a ação de ir para o ponto de visitante
        }

        /// <summary>
        /// Recomputes the end date from the type and the new start date, then refreshes the counts.
        /// Unlike the type handler, this also runs for area destinations.
        /// </summary>
        private void SelectedDateChanged_click(object sender, EventArgs e)
        {
            using (IntegradorDbContext db = new IntegradorDbContext())
            {
                if (dtValidadeIni.SelectedDate != null && cbTipoVisitante.SelectedValue != null)
                {
                    int.TryParse(cbTipoVisitante.SelectedValue.ToString(), out tipoVisitante);

                    DateTime.TryParse(dtValidadeIni.SelectedDate.ToString(), out DateTime validadeInicial);

                    var visitanteApoDoTipo = db.VisitanteTipo.FirstOrDefault(x => x.visitante_tipo == tipoVisitante && x.condominio_id == GlobalVariables.ID_CONDOMINIO);

                    VisitanteHelper.DefinirValidade(FindResource("tbStyleDisable") as Style, ref dtValidade, visitanteApoDoTipo, validadeInicial);

                    MostrarConvitesDisponives();

                }
            }

        }
        /// <summary>
        /// Stores the chosen item and toggles the contacts button. It reapplies the previous type
        /// after the combo may be reloaded, presets the end date for areas, and refreshes the
        /// counts.
        /// </summary>
        private void GetRetornoControleBusca(ControleBusca.ItenBusca itemSelecionado)
        {
            destinoSelecionado = itemSelecionado;

            if (destinoSelecionado?.CondominioId == null && destinoSelecionado?.AreaId == null)
            {
                btContatos.Visibility = Visibility.Visible;
            }
            else
            {
                btContatos.Visibility = Visibility.Collapsed;
            }

            // Captured before the area reload replaces the combo items, so the choice can be
            // restored if the new list still contains it.
            var tipoSelecionado = cbTipoVisitante.SelectedValue;

            if (destinoSelecionado?.AreaId != null)
            {
                using (IntegradorDbContext db = new IntegradorDbContext())
                {
                    Combo.CarregarTipoVisitante(ref cbTipoVisitante, blankValue: true, areaId: (int)destinoSelecionado.AreaId);

                    // With nothing selected, tipoSelecionado is null and Convert.ToInt32 yields 0.
                    var id = Convert.ToInt32(tipoSelecionado);

                    var combo = cbTipoVisitante.Items.Cast<ComboValues>().Any(x => x.id == id);

                    if (combo)
                    {
                        cbTipoVisitante.SelectedValue = id;
                    }

                    var area = db.Area.Where(x => x.area == destinoSelecionado.AreaId).FirstOrDefault();

                    if (area != null)
                    {
                        // The end date is set to the last second of the quota period. For example,
                        // with a daily quota it becomes 23:59:59 of the start day; with a monthly
                        // quota it becomes the last second of the start month.
                        var inicio = dtValidadeIni.SelectedDate?.Date ?? DateTime.Today;

                        if (area.qtd_reserva_dia > 0)
                        {
                            var fim = inicio.AddDays(1).AddSeconds(-1);
                            dtValidade.SelectedDate = fim;
                        }
                        else if (area.qtd_reserva_semana > 0)
                        {
                            var inicioSemana = inicio.AddDays(-(int)inicio.DayOfWeek);
                            var fimSemana = inicioSemana.AddDays(7).AddSeconds(-1);
                            dtValidade.SelectedDate = fimSemana;
                        }
                        else if (area.qtd_reserva_mes > 0)
                        {
                            var inicioMes = new DateTime(inicio.Year, inicio.Month, 1);
                            var fimMes = inicioMes.AddMonths(1).AddSeconds(-1);
                            dtValidade.SelectedDate = fimMes;
                        }
                        else if (area.qtd_reserva_ano > 0)
                        {
                            var inicioAno = new DateTime(inicio.Year, 1, 1);
                            var fimAno = inicioAno.AddYears(1).AddSeconds(-1);
                            dtValidade.SelectedDate = fimAno;
                        }
                        else
                        {
                            // An area without any quota falls back to the selected type's default
                            // validity.
                            if (int.TryParse(cbTipoVisitante.SelectedValue?.ToString(), out int id_tipo))
                            {
                                var visitanteTipo = db.VisitanteTipo.FirstOrDefault(x => x.visitante_tipo == id_tipo && x.condominio_id == GlobalVariables.ID_CONDOMINIO);
                                VisitanteHelper.DefinirValidade(FindResource("tbStyleDisable") as Style, ref dtValidade, visitanteTipo, null);
                            }
                        }
                    }
                }
            }
            else
            {
                // For non-area destinations the combo is not reloaded, so it keeps whatever list
                // it last had, including an area-filtered list from an earlier selection.
                var id = Convert.ToInt32(tipoSelecionado);

                var combo = cbTipoVisitante.Items.Cast<ComboValues>().Any(x => x.id == id);

                if (combo)
                {
                    cbTipoVisitante.SelectedValue = id;
                }
            }

            MostrarConvitesDisponives();
        }
        private void btRemoveDestino_click(object sender, RoutedEventArgs e)
        {
            // The local variable here is the clicked row's invitation, not the window's selected
            // destination.
            var destinoSelecionado = ((sender as Button).DataContext as VisitanteHelper.ConvidadoArea);
            if (destinoSelecionado == null)
                return;

            // An entry without a visitante_destino_id_local was issued by the resident and cannot
            // be ended from this window.
            if (destinoSelecionado.visitante_destino_id_local == null)
            {
                MessageBoxPersonalizada.Show(
                Window.GetWindow(this),
                $"Esta ação não pode ser realizada, pois o convite foi emitido pelo morador. Para revogá-lo, solicite ao anfitrião da unidade que realize o cancelamento.",
                "Acesso negado",
                icone: "warning");

                return;
            }

            if (MessageBoxPersonalizada.Show(
                this,
                $"Ao encerrar este convite, o visitante será removido da contagem de convites utilizados da área comum.\r\nDeseja realmente encerrar este convite?",
                "Encerrar convite?",
                icone: "warning",
                botoes: "YesNo") != MessageBoxResult.Yes)
            {
                return;
            }

            // After the exit is registered, refreshing the counts removes the entry from the
            // used-invitations figure.
            VisitanteController.RegistrarSaidaComDestino(destinoSelecionado.id_local, (int)destinoSelecionado.visitante_destino_id_local, GlobalVariables.PessoaLogada.pessoa);

            MostrarConvitesDisponives();

            TratarMensagem(true, "Convite removido com sucesso", false);
        }

        /// <summary>
        /// Selects the item and scrolls to it at once. It scrolls again at ContextIdle, after
        /// layout, because the row container may not exist before then. If no container is
        /// generated, nothing is highlighted.
        /// </summary>
        private void DestacarItem(ListView listView, object item)
        {
            listView.SelectedItem = item;

            // Fazer o scroll para o item
            listView.UpdateLayout();
            listView.ScrollIntoView(item);

            // Aguarda o layout atualizar antes de scrollar
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                listView.UpdateLayout();
                listView.ScrollIntoView(item);

                // Pega o container visual do item
                var container = listView.ItemContainerGenerator.ContainerFromItem(item) as ListViewItem;
                if (container != null)
                {
                    container.BringIntoView(); // Força o scroll até o item
                    container.Focus(); // Foca no item

                    // Aplica um efeito de destaque
                    var originalBackground = new SolidColorBrush(Colors.Transparent);
                    container.Background = originalBackground;

                    // Each cycle lasts 250 ms forward and 250 ms back, so three repeats pulse for
                    // about 1.5 s.
                    var animation = new ColorAnimation
                    {
                        From = Colors.Orange,
                        To = Colors.Gold,
                        Duration = TimeSpan.FromMilliseconds(250),
                        AutoReverse = true,
                        RepeatBehavior = new RepeatBehavior(3) // Pulsar 3 vezes
                    };

                    animation.Completed += (s, e) =>
                    {
                        // Clearing the local value returns the row to its style's background
                        // instead of leaving the animated brush in place.
                        container.ClearValue(ListViewItem.BackgroundProperty); // Resetar a cor
                    };

                    originalBackground.BeginAnimation(SolidColorBrush.ColorProperty, animation);
                }
            }), System.Windows.Threading.DispatcherPriority.ContextIdle);
        }
    }
}
