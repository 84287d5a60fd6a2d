/*
 * Handles the input side of the visitor registration window: it looks up a registered visitor or
 * access authorization from the typed document, fills or clears the form, and decides which action
 * buttons the logged-in user sees. The window holds two records, Visitante and Autorizacao; a
 * document lookup that finds one sets it and clears the other, and the one set drives TrataBotoes
 * and the reload helpers. Editing the document sets documentoAlterado, and the lookup runs when
 * the field loses focus or when the state or country changes. The save, end-access and mark-exit
 * handlers persist through controllers, raise VisitanteCadastrado, reread the visitor from a new
 * database context and redraw the form. Smaller helpers filter typed and pasted text, build the
 * document type list, pick today's time zone and build the status text.
 */
using AForge.Video.DirectShow;
using Integrador.Controller;
using Integrador.Model;
using Integrador.Utility;
using Integrador.View;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
using MiveMex.Enumeration;
using MiveMex.Model;
using MiveMex.Model.Modulo;
using MiveMex.Support;
using MiveMex.View;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Visitante = MiveMex.DB.Model.Visitante;
using Dispositivo = MiveMex.DB.Model.Dispositivo;

namespace Integrador
{
    /// <summary>
    /// Lógica interna para NovoVisitante.xaml
    /// </summary>
    public partial class NovoVisitante : Window
    {
        /// <summary>
        /// Looks up the typed document and loads whatever record it belongs to into the form. A
        /// match with a registered visitor wins over a match with an authorization, and whichever
        /// is loaded clears the other, so at most one of Visitante and Autorizacao is set
        /// afterwards.
        /// </summary>
        private void CompletarDadosDocumento()
        {
            // Caso esteja em edição de documento, então não é preciso completar os dados, pois no final do método de edição do campo documento o mesmo é chamado.
            if (GlobalVariables.EDICAO_DOCUMENTO && !novoGeral)
                return;

            // The lookup runs only with a complete key. A type and a number are always required,
            // "rg" also needs a state and "p" a country. The "pr" type never triggers a lookup.
            // For example, choosing "rg" with number 1234 but no state returns here.
            if (cbTipoDocumento.SelectedIndex == -1 ||
                cbTipoDocumento.SelectedValue == null ||
                string.IsNullOrWhiteSpace(tbDocumento.Text) ||
                (cbTipoDocumento.SelectedValue?.ToString() == "rg" && string.IsNullOrWhiteSpace(cbEstado.SelectedValue?.ToString()) ||
                (cbTipoDocumento.SelectedValue?.ToString() == "p" && string.IsNullOrWhiteSpace(cbPais.SelectedValue?.ToString())) ||
                cbTipoDocumento.SelectedValue?.ToString() == "pr"))
                return;

            // Taken before the lookup so the else branch below can tell whether a previously
            // loaded record must be wiped from the form.
            bool isVisitanteNovo = Visitante == null && Autorizacao == null;

            using (IntegradorDbContext context = new IntegradorDbContext())
            {
                // Takes the type, number, state and country as strings and returns a
                // visitor/authorization pair; the branches below assume at most one of them is
                // used.
                var (visitanteDB, autorizacaoDB) = Integrador.View.VisitanteHelper.CompletarDadosDocumento(cbTipoDocumento.SelectedValue?.ToString(), tbDocumento.Text, cbEstado.SelectedValue?.ToString(), cbPais.SelectedValue?.ToString());

                if (visitanteDB != null)
                {
                    this.Visitante = visitanteDB;
                    this.Autorizacao = null; // Se já está associado a um visitante cadastrado, a autorização é descartada
                    // The credential control is told the new origin right after the fields change,
                    // so its device list follows the loaded record.
                    credencialControl.SetOrigem(Visitante, Autorizacao);

                    // A default state is written into the loaded visitor only when it has none; a
                    // visitor with a stored state keeps it.
                    if (Visitante.documento_uf_id == null && !string.IsNullOrWhiteSpace(GlobalVariables.UF_PADRAO))
                    {
                        Visitante.documento_uf_id = GlobalVariables.UF_PADRAO;
                    }

                    // The type combo is refilled with the record's type preselected before
                    // CarregarVisitante fills the rest of the form.
                    Integrador.Utility.Combo.CarregarTipoVisitante(ref cbTipoVisitante, true, false, this.Visitante.visitante_tipo_id);

                    CarregarVisitante();
                    GerenciarInteracoesNaInterfaceDoUsuario();
                }
                else if (autorizacaoDB != null)
                {
                    this.Visitante = null; // Se já está associado a uma autorização cadastrada, o visitante é descartado
                    this.Autorizacao = autorizacaoDB;
                    credencialControl.SetOrigem(Visitante, Autorizacao);

                    Integrador.Utility.Combo.CarregarTipoVisitante(ref cbTipoVisitante, true, false, this.Autorizacao.visitante_tipo_id);
                    CarregarAutorizacaoAcesso();
                    GerenciarInteracoesNaInterfaceDoUsuario();
                }
                else
                {
                    // When nothing matches and the form was already empty, nothing is touched, so
                    // text typed for a new visitor survives a failed lookup.
                    if (!isVisitanteNovo)
                    {
                        // Se antes não era um visitante novo e após alterar o documento para um inválido, limpa os campos de visitante e autorização. Agora é um visitante novo não registrada no sistema.
                        this.Visitante = null;
                        this.Autorizacao = null;
                        cbTipoVisitante.SelectedValue = 0;
                        tbNome.Text = "";
                        tbEmail.Text = "";
                        tbEmpresa.Text = "";
                        tbTelefone.Text = "";
                        tbMarcaModelo.Text = "";
                        tbPlaca.Text = "";
                        tbVeiculoCor.Text = "";
                        tbAnotacaoPortaria.Text = "";
                        // The photo goes back to the default resident picture instead of staying
                        // empty.
                        imFoto.ImageSource = ImageUtils.CarregarBitmapSeguro(GlobalVariables.FOTO_PADRAO_MORADOR);

                        GerenciarInteracoesNaInterfaceDoUsuario();
                    }
                }

                // Recomputed after every lookup; the guard at the top of this method reads it
                // together with EDICAO_DOCUMENTO.
                this.novoGeral = Visitante == null && Autorizacao == null;

            }
        }

        /// <summary>
        /// Sets the visibility of the action buttons from three inputs: the selected visitor type
        /// and its allowed profiles, whether an existing visitor is loaded, and whether that
        /// visitor's visit is open.
        /// </summary>
        private void TrataBotoes()
        {
            using (IntegradorDbContext contexto = new IntegradorDbContext())
            {
                int tipoSelecionado;
                VisitanteTipo visitanteTipo = null;
                bool hasPermission = false;
                // No parsable type selected counts as permitted; the guest lookup button keeps its
                // previous visibility in that case, because it is only set inside this branch.
                if (int.TryParse(cbTipoVisitante.SelectedValue?.ToString(), out tipoSelecionado))
                {
                    // The type must be active and belong to the current condominium; otherwise
                    // visitanteTipo is null and the checks below treat it as having no profile
                    // list.
                    visitanteTipo = contexto.VisitanteTipo.Where(x => x.ativo && x.visitante_tipo == tipoSelecionado && x.condominio_id == GlobalVariables.ID_CONDOMINIO).FirstOrDefault();

                    if (!string.IsNullOrEmpty(visitanteTipo?.perfil))
                    {
                        // perfil is a comma-separated list of user levels. Entries that don't
                        // parse are dropped, so "1, 3,x" gives [1, 3], and a user of level 3 is
                        // permitted while level 2 is not.
                        List<int> usuariosPermitidos = visitanteTipo?.perfil?.Split(',')
                            .Select(x =>
                            {
                                return int.TryParse(x?.Trim(), out int v) ? (int?)v : null;
                            })
                            .Where(x => x.HasValue)
                            .Select(x => x.Value)
                            .ToList();
                        hasPermission = usuariosPermitidos.Contains((int)GlobalVariables.PessoaLogada?.nivel);
                    }
                    else
                    {
                        // An empty profile list leaves the type open to every user level.
                        hasPermission = true;
                    }

                    bool? liberarUso = false;
                    // areas is a comma-separated list of area ids. The guest lookup button shows
                    // when at least one of those areas has periodo_tipo 3; ids that don't parse or
                    // areas that aren't found are ignored.
                    if (visitanteTipo?.areas != null)
                    {
                        string[] areaIds = visitanteTipo?.areas?.Split(',');
                        foreach (string areaId in areaIds)
                        {
                            if (int.TryParse(areaId, out int id))
                            {
                                Area area = contexto.Area.Where(x => x.area == id).FirstOrDefault();
                                if (area != null && area.periodo_tipo == 3)
                                {
                                    liberarUso = true;
                                }
                            }
                        }
                    }

                    btConcultaConvidados.Visibility = (bool)liberarUso ? Visibility.Visible : Visibility.Collapsed;

                }
                else
                {
                    hasPermission = true;
                }

                // Caso visitante possuir id não será um novo registro
                if (Visitante != null)
                {
                    // Without permission an existing visitor becomes read-only here: save,
                    // actions, delete and all access buttons are hidden.
                    if (!hasPermission)
                    {
                        btSalvar.Visibility = Visibility.Collapsed;
                        btAcoes.Visibility = Visibility.Collapsed;

                        // Pegar o item do menu que tem o Name igual a "btExcluir"
                        if (cmAcoes != null)
                        {
                            cmAcoes.Items.OfType<MenuItem>().FirstOrDefault(item => item.Name == "btExcluir").Visibility = Visibility.Collapsed;
                        }

                        btRegistrarAcesso.Visibility = Visibility.Collapsed;
                        btEncerrarAcesso.Visibility = Visibility.Collapsed;
                        btCadastrarVisitas.Visibility = Visibility.Collapsed;
                        btMarcarSaida.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        btSalvar.Visibility = Visibility.Visible;
                        btAcoes.Visibility = Visibility.Visible;
                        
                        // Pegar o item do menu que tem o Name igual a "btExcluir"
                        if (cmAcoes != null)
                        {
                            MenuItem menuItem = cmAcoes.Items.OfType<MenuItem>().FirstOrDefault(item => item.Name == "btExcluir");
                            menuItem.Visibility = Visibility.Visible;
                            // The delete entry is first made visible, then VerificarPermissao
                            // applies the "DEL" right of "VDS.COND.VISITANTE" for the user's level
                            // to that same menu item through the ref parameter.
                            Utility.Util.VerificarPermissao(GlobalVariables.PessoaLogada?.nivel, "VDS.COND.VISITANTE", ref menuItem, "DEL" );
                        }

                        // Caso esteja visível o botão "Registrar Acesso" é porque não é visita aberta, logo, o Evento o botão "Encerrar Visita" não pode ser habilitado AINDA
                        if (Visitante.VisitaEmAberto())
                        {
                            // This block runs only when the visit was not open the last time the
                            // buttons were drawn. Encerrar is then disabled for 2 seconds, so a
                            // fast second click right after registering entry does not end the
                            // visit at once.
                            if (btRegistrarAcesso.Visibility == Visibility.Visible)
                            {
                                Func<Task> desabilitaBotaoDelay = async () =>
                                {
                                    btEncerrarAcesso.IsEnabled = false;
                                    await Task.Delay(2000); // Aguarda 2 segundos (2000 milissegundos)
                                    btEncerrarAcesso.IsEnabled = true;
                                };
                                // Invoca a Func
                                desabilitaBotaoDelay();
                            }
                            btRegistrarAcesso.Visibility = Visibility.Collapsed;
                            btEncerrarAcesso.Visibility = Visibility.Visible;
                            btCadastrarVisitas.Visibility = Visibility.Visible;

                            // Caso tenha algum dispositivo cadastrado no visitante que esteja dentro do condomínio, exibe o botão de Marcar saída.
                            if (credencialControl.GetDispositivosDb(contexto).Any(x => x.dentro_condominio == true))
                            {
                                btEncerrarAcesso.Style = (Style)FindResource("btStyleTransparente");
                                tbEncerrarAcesso.Foreground = (Brush)FindResource("CorPrincipal");
                                btMarcarSaida.Visibility = Visibility.Visible;
                            }
                            else
                            {
                                btEncerrarAcesso.Style = (Style)FindResource("btStyle");
                                tbEncerrarAcesso.Foreground = Brushes.White;
                                btMarcarSaida.Visibility = Visibility.Collapsed;
                            }
                        }
                        else
                        {
                            btRegistrarAcesso.Visibility = Visibility.Visible;
                            btEncerrarAcesso.Visibility = Visibility.Collapsed;
                            btMarcarSaida.Visibility = Visibility.Collapsed;
                            btCadastrarVisitas.Visibility = Visibility.Collapsed;

                        }

                    } 
                }
                else
                {
                    // Pegar o item do menu que tem o Name igual a "btExcluir"
                    if (cmAcoes != null)
                    {
                        cmAcoes.Items.OfType<MenuItem>().FirstOrDefault(item => item.Name == "btExcluir").Visibility = Visibility.Collapsed;
                    }

                    // A record not yet saved can only register entry; ending the visit, marking
                    // exit and the actions menu need a stored visitor.
                    btRegistrarAcesso.Visibility = Visibility.Visible;
                    btEncerrarAcesso.Visibility = Visibility.Collapsed;
                    btMarcarSaida.Visibility = Visibility.Collapsed;
                    btCadastrarVisitas.Visibility = Visibility.Collapsed;

                    btAcoes.Visibility = Visibility.Collapsed;

                    // Quando for uma nova autorização, o botão salvar fica escondido, pois a autorização é salva apenas ao registar a entrada
                    if (Autorizacao != null)
                    {
                        btSalvar.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        btSalvar.Visibility = Visibility.Visible;
                    }

                    // Repeats the profile-list parse from above, now for records not yet saved,
                    // and only hides Registrar Acesso.
                    if (hasPermission)
                    {
                        if (!string.IsNullOrEmpty(visitanteTipo?.perfil))
                        {
                            List<int> usuariosPermitidos = visitanteTipo?.perfil?.Split(',')
                            .Select(x =>
                            {
                                return int.TryParse(x?.Trim(), out int v) ? (int?)v : null;
                            })
                            .Where(x => x.HasValue)
                            .Select(x => x.Value)
                            .ToList();
                            if (usuariosPermitidos != null && !usuariosPermitidos.Contains((int)GlobalVariables.PessoaLogada.nivel))
                            {
                                btRegistrarAcesso.Visibility = Visibility.Collapsed;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Changing the state completes the "rg" key, so the lookup is retried.
        /// </summary>
        private void CbEstado_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CompletarDadosDocumento();
        }

        /// <summary>
        /// The lookup runs once per edit, on leaving the field, instead of on every keystroke.
        /// </summary>
        private void TbDocumento_LostFocus(object sender, RoutedEventArgs e)
        {
            // Se o documento foi alterado manualmente procura pelo visitante ou autorização para preencher os dados automaticamente
            if (documentoAlterado)
            {
                if (cbTipoDocumento.SelectedValue?.ToString() == "cpf" && !string.IsNullOrWhiteSpace(Util.GetOnlyNumbers(this.tbDocumento.Text)))
                {
                    // An invalid CPF only shows a warning; the lookup below still runs with the
                    // typed number.
                    if (!Util.ValidarCPF(Util.GetOnlyNumbers(this.tbDocumento.Text)))
                        MessageBoxPersonalizada.Show(this, "Número de CPF não corresponde a um número de CPF valido", "CPF invalido", "error");
                }
                CompletarDadosDocumento();
            }
            // Reset whether or not a lookup ran, so focusing the field again without typing does
            // not repeat it.
            this.documentoAlterado = false;
        }

        /// <summary>
        /// Ends the open visit. The record is saved first and the exit registered after, then the
        /// visitor is reread by id_local from a new context, so the form and buttons show the
        /// closed state and not the copy held before the exit.
        /// </summary>
        private void btEncerrarAcesso_Click(object sender, RoutedEventArgs e)
        {
            SalvarRegistroVisitante(false);
            RegistrarSaida();
            cbTipoVisitante.SelectedValue = null; // Não sei porque precisou disso
            credencialControl.SetDtValidade(null);
            // Listeners are notified before the reload so they can refresh their own lists.
            VisitanteCadastrado?.Invoke();
            using (IntegradorDbContext context = new IntegradorDbContext())
            {
                Visitante = context.Visitante.FirstOrDefault(x => x.id_local == Visitante.id_local);
            }
            CarregarVisitante();
            credencialControl.CarregarCredenciais();
            GerenciarInteracoesNaInterfaceDoUsuario();
        }

        /// <summary>
        /// Opens the biometric capture as a modal dialog owned by this window, using the equipment
        /// manufacturer held in equipamentoFabricante.
        /// </summary>
        private void BtAssociarBiometria_Click(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded)
            {
                // Evitar erro de InvalidOperationException ao abrir, pois em TrataCampos(), o item do Combo cbTipoVisitante é selecionado, mas a janela ainda não foi carregada
                return;
            }

            // Type 0 is treated as no type chosen, the same value CompletarDadosDocumento writes
            // when it clears the form.
            if (cbTipoVisitante.SelectedValue == null || int.Parse(cbTipoVisitante.SelectedValue.ToString()) == 0)
            {
                MessageBoxPersonalizada.Show(this, "Selecione o tipo do visitante.", "Erro", "error");
                return;
            }

            LogManager.Add(null, LogTipo.INFO, "Abrindo captura de biometria para o visitante " + Visitante?.nome);
            novaBioJanela = new NovaBioJanela();
            novaBioJanela.ucCadastroBio.BiometriaFabricante = equipamentoFabricante;
            novaBioJanela.Owner = this;
            novaBioJanela.ShowDialog();
        }

        /// <summary>
        /// The popup timer is stopped so it does not fire after the window closes, and the owner
        /// window is brought back to the front.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            timerPopUp.Stop();
            this.Owner.Activate();
        }

        /// <summary>
        /// Saves only when ValidarCampos(true) passes; a failed validation stops here, so no device
        /// cleanup and no VisitanteCadastrado event.
        /// </summary>
        private void BtSalvar_Click(object sender, RoutedEventArgs e)
        {
            if (ValidarCampos(true))
            {
                if (SalvarRegistroVisitante(true))
                {
                    this.Close();
                }

                // Tipo 3 with an empty serial is the case the existing comment names; the device
                // is removed by its id_local.
                if (Dispositivo != null && Dispositivo.tipo_id == 3 && string.IsNullOrEmpty(credencialControl.tbSerial.Text))
                {
                    // Excluit o dispositivo caso o serial não foi preenchido para evitar erro de registro na BD
                    DispositivoController.ExcluirDispositivo(Dispositivo.id_local);
                }

                VisitanteCadastrado?.Invoke();
            }
        }
        private void TbTelefone_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing the phone field clears it only when it holds no digits, so a stored number is kept.
            if (string.IsNullOrWhiteSpace(Util.GetOnlyNumbers(tbTelefone.Text)))
                tbTelefone.Text = "";
        }

        private void TbDocumento_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Each masked field passes its own mask key ("documento", "telefone", "placa",
            // "dtNascimento") to the shared cursor placement helper.
            Integrador.Utility.Util.posicionarCursor(ref tbDocumento, ref e, "documento");
        }

        private void TbTelefone_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Integrador.Utility.Util.posicionarCursor(ref tbTelefone, ref e, "telefone");
        }

        private void AumentaFoto_Click(object sender, RoutedEventArgs e)
        {
            // The photo path is chosen from the visitor or the authorization id, whichever is
            // loaded; the last argument is passed as false.
            fotoGrande = new FotoGrande(GaleriaRepository.GetImagePath(null, Visitante?.id_local, Autorizacao?.id_local, false));
            fotoGrande.Owner = this;
            fotoGrande.ShowDialog();
        }

        private void BtContatos_Click(object sender, RoutedEventArgs e)
        {
            // The contact list belongs to the selected destination's unit, so without a
            // destination there is nothing to open.
            if (destinoSelecionado == null)
                return;

            ListaContatos f = new ListaContatos (destinoSelecionado.Unidade);
            // The event is subscribed before ShowDialog so a contact picked in the dialog reaches
            // ListaContatos_AtribuiContato, which writes the name into tbAutorizadoPor.
            f.AtribuiContato += ListaContatos_AtribuiContato; // O evento AtribuiContato esta na pagina ListaContatos.
            f.Owner = this;
            f.ShowDialog();
        }
        private void ListaContatos_AtribuiContato(string pessoaNome)
        {
            // Aqui você metodo que atribui o pedaco de texto a textBox
            this.tbAutorizadoPor.Text = pessoaNome;
        }

        /// <summary>
        /// Builds the status text from the visit fields. Blacklist wins over everything; then null
        /// or true finalizada means inactive; then a dtFim earlier than now means expired; anything
        /// else is active.
        /// </summary>
        public string GetInfoStatusFromVisitante(bool? finalizada, DateTime? dtFim, int? visitanteTipoId)
        {
            string strStatus = "";

            if (visitanteTipoId == GlobalVariables.VISITANTE_TIPO_LISTA_NEGRA_ID)
                strStatus = "Lista Negra";
            else
                if (finalizada == null || (bool)finalizada)
                strStatus = "Visita inativa";
            else if (dtFim != null && dtFim < DateTime.Now)
                strStatus = "Visita expirada";
            else
                strStatus = "Visita ativa";

            // Adiciona texto no segundo parenteses se o visitante for pre-cadastrado
            if (GlobalVariables.PRE_CADASTRA_VISITANTE && Dispositivo != null && Dispositivo.pre_cadastrado)
            {
                // For example, finalizada false and dtFim yesterday on a pre-registered device
                // gives "Visita expirada (Pré-cadastrado)". The suffix needs
                // PRE_CADASTRA_VISITANTE on and a loaded Dispositivo.
                strStatus = $"{strStatus} (Pré-cadastrado)";
            }

            return strStatus;
        }

        private void TbSerial_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Bloqueia enter de acionar o salvamento
            if (e.Key == System.Windows.Input.Key.Return || e.Key == System.Windows.Input.Key.Return)
            {
                // Marking the key as handled stops it from reaching the window, so it can't reach
                // a default save button.
                e.Handled = true;
                return;
            }
        }

        private void BtFechar_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void FecharJanela()
        {
            Close();
        }

        /// <summary>
        /// The country completes the passport key, but the lookup only runs while the name is still
        /// empty, so a form already filled is not replaced.
        /// </summary>
        private void cbPais_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(tbNome.Text))
                CompletarDadosDocumento();
        }

        private void TbDocumento_TextChanged(object sender, TextChangedEventArgs e)
        {
            documentoAlterado = true;
        }

        private void TbPlaca_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Integrador.Utility.Util.posicionarCursor(ref tbPlaca, ref e, "placa");
        }

        private void HandleDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// An authorization takes precedence over a visitor when picking which schedule to open;
        /// with neither loaded nothing opens.
        /// </summary>
        private void BtHorariosH_Click(object sender, RoutedEventArgs e)
        {
            if (Autorizacao != null)
            {
                HorariosJanela h = new HorariosJanela(Autorizacao.id_local);
                h.Owner = this;
                h.ShowDialog();
            }
            else if(Visitante != null)
            {
                HorariosJanela h = new HorariosJanela(null, Visitante.id_local);
                h.Owner = this;
                h.ShowDialog();
            }
        }


        /// <summary>
        /// Picks the time zone that applies today: among zones whose weekday flags include today,
        /// the one with the latest fim. Returns null when no zone covers today.
        /// </summary>
        private ZonaTempo ValidarZonaTempo(List<ZonaTempo> zonasTempo)
        {
            List<int> dias = new List<int>();
            List<ZonaTempo> zonasTempoComMaiorFim = new List<ZonaTempo>();

            foreach (var zt in zonasTempo)
            {
                // The list is cleared for each zone, so only the current zone's flags are checked
                // against today.
                dias.Clear();

                // The flags map to DayOfWeek numbers, so they compare directly with
                // DateTime.Now.DayOfWeek.
                if (zt.domingo == true)
                    dias.AddRange(new List<int>() { (int)DayOfWeek.Sunday });

                if (zt.segunda == true)
                    dias.AddRange(new List<int>() { (int)DayOfWeek.Monday });

                if (zt.terca == true)
                    dias.AddRange(new List<int>() { (int)DayOfWeek.Tuesday });

                if (zt.quarta == true)
                    dias.AddRange(new List<int>() { (int)DayOfWeek.Wednesday });

                if (zt.quinta == true)
                    dias.AddRange(new List<int>() { (int)DayOfWeek.Thursday });

                if (zt.sexta == true)
                    dias.AddRange(new List<int>() { (int)DayOfWeek.Friday });

                if (zt.sabado == true)
                    dias.AddRange(new List<int>() { (int)DayOfWeek.Saturday });

                // A zone counts only when today's weekday is in the day list; days are
                // gathered from this zone only.
                if (dias.Contains((int)DateTime.Now.DayOfWeek))
                {
                    // fim deve ser maior que o anterior, caso a condição seja verdadeira, remove todos os elementos da lista
                    if (!zonasTempoComMaiorFim.Any(x => x.fim > zt.fim))
                    {
                        // The list never holds more than one zone: a zone whose fim is not lower
                        // than the kept one replaces it. With A ending 18:00 and B ending 20:00,
                        // both valid today, A is kept first, then B replaces it; a later zone also
                        // ending 20:00 would replace B.
                        zonasTempoComMaiorFim.RemoveAll(x => true);
                        zonasTempoComMaiorFim.Add(zt);
                    }
                }
            }
            // Caso a lista tenha apenas uma zona de tempo, retorna esta
            if (zonasTempoComMaiorFim.Count() == 1)
                return zonasTempoComMaiorFim.FirstOrDefault();
            else
                return null;
        }
        /// <summary>
        /// Shows or hides the form's error line. A null message hides it and clears the text.
        /// </summary>
        private void TratarMensagemCadastro(VisitanteHelper.MensagemFormularioVisitante mfv)
        {
            // Dispatcher.Invoke lets this be called from threads other than the UI thread. Loaded
            // priority runs it after pending layout work.
            Dispatcher.Invoke(() =>
            {
                if (mfv != null)
                {
                    spMensagemErro.Visibility = Visibility.Visible;
                    tbMensagemErro.Text = mfv.Mensagem;
                }
                else
                {
                    spMensagemErro.Visibility = Visibility.Collapsed;
                    tbMensagemErro.Text = "";

                }
            }, System.Windows.Threading.DispatcherPriority.Loaded);
        }

        // Botão de "Marcar Saída" indica que o visitante (agora é chamado de veículo visitante) está fora do cond. de automóvel. Porém ainda continua na área comum do cond.
        // Após essa indicação, ele só poderá ser chamado para entrar novamente na portaria com o controle TAG. 
        private void BtMarcarSaida_Click(object sender, RoutedEventArgs e)
        {
            using (IntegradorDbContext context = new IntegradorDbContext())
            {
                // Monitora as passagens dos controles (TAG) associados a pessoa, marcando como saída
                List<Dispositivo> listaEntradas = context.Dispositivo.Where(x => x.ativo == true && x.visitante_id_local == Visitante.id_local).ToList();
                if (listaEntradas.Any())
                {
                    listaEntradas.ForEach(x =>
                    {
                        VisitanteController.TratarPassagem(null, null, x.id_local, false, true, GlobalVariables.PessoaLogada?.pessoa);
                    });

                }
            }
            // The visitor is reread from a new context after the passages, so CarregarVisitante
            // and TrataBotoes see the updated record.
            VisitanteCadastrado?.Invoke();
            using (IntegradorDbContext context = new IntegradorDbContext())
            {
                Visitante = context.Visitante.FirstOrDefault(x => x.id_local == Visitante.id_local);
            }
            // Faz registro da ação:
            EventoController.RegistrarEventoAcesso(EventoTipoGeral.MARCAR_SAIDA_MANUAL_V, GlobalVariables.PessoaLogada.id_local, null, Visitante.id_local);

            CarregarVisitante();
            credencialControl.CarregarCredenciais();
            TrataBotoes();
        }

        /// <summary>
        /// Adds one known document type to the combo. Input is matched without regard to case, and
        /// unknown codes are ignored.
        /// </summary>
        private void cbTipoDocumento_addItem(string documento)
        {
            Tuple<string, string> novoDocumento = null;
            if (documento.ToLower() == "rg")
                novoDocumento = new Tuple<string, string>("RG", "rg");
            else if (documento.ToLower() == "cpf")
                novoDocumento = new Tuple<string, string>("CPF", "cpf");
            else if (documento.ToLower() == "p")
                novoDocumento = new Tuple<string, string>("Passaporte", "p");
            else
                return;

            // Duplicates are detected by display name, so each type appears once however often
            // this is called.
            if (listaTipoDocumento.Any(x => x.Item1 == novoDocumento.Item1))
                return;

            listaTipoDocumento.Add(novoDocumento);
            this.cbTipoDocumento.DisplayMemberPath = "Item1";
            this.cbTipoDocumento.SelectedValuePath = "Item2";
            // ItemsSource is reassigned after each add, and the first type added is selected
            // automatically when it is the only entry.
            this.cbTipoDocumento.ItemsSource = listaTipoDocumento;

            if (this.cbTipoDocumento.Items.Count == 1)
                this.cbTipoDocumento.SelectedIndex = 0;
        }

        private void MtbDataNascimento_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Integrador.Utility.Util.posicionarCursor(ref mtbDataNascimento, ref e, "dtNascimento");
        }

        private void PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Keystrokes are dropped when they contain anything IsTextAllowed rejects.
            e.Handled = !IsTextAllowed(e.Text);
        }

        private void TextBoxPasting(object sender, DataObjectPastingEventArgs e)
        {
            // Pasting anything that isn't text is always cancelled; text is checked with the same
            // rule as typing.
            if (e.DataObject.GetDataPresent(typeof(String)))
            {
                if (!IsTextAllowed((string)e.DataObject.GetData(typeof(string))))
                {
                    e.CancelCommand();
                }
            }
            else
            {
                e.CancelCommand();
            }
        }
        private static bool IsTextAllowed(string text)
        {
            // The pattern matches any run of characters other than digits, dots and hyphens, so
            // "12.3-4" passes and "12a" fails. An empty string passes.
            Regex regex = new Regex("[^0-9.-]+"); //regex that matches disallowed text
            return !regex.IsMatch(text);
        }

        private void CbEstadoVisitante_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Retorna o valor do serial com base nas normas do equipamento
        /// </summary>
        /// <returns>Serial ajustado</returns>
        private string GetSerial()
        {
            // An unparsable device type leaves dispositivoTipo at 0, and the switch handles it
            // like any other value.
            int.TryParse(credencialControl.cbTipoDispositivo.SelectedValue.ToString(), out var dispositivoTipo);
            switch (dispositivoTipo)
            {
                case (int)TipoDispositivo.SENHA:
                    // Password and facial serials are returned upper-cased without validation.
                    return credencialControl.tbSerial.Text.ToUpper();
                case (int)TipoDispositivo.TAG:
                    // TAG and CONTROLE serials must pass Util.ValidarSerial, which also receives
                    // the textbox by ref; a serial that fails yields "".
                    if (Util.ValidarSerial(credencialControl.tbSerial.Text.ToUpper(), ref credencialControl.tbSerial))
                        return credencialControl.tbSerial.Text.ToUpper();
                    else
                        return "";
                case (int)TipoDispositivo.CONTROLE:
                    if (Util.ValidarSerial(credencialControl.tbSerial.Text.ToUpper(), ref credencialControl.tbSerial))
                        return credencialControl.tbSerial.Text.ToUpper();
                    else
                        return "";
                case (int)TipoDispositivo.FACIAL:
                    return credencialControl.tbSerial.Text.ToUpper();
                default:
                    // Unknown device types always yield an empty serial.
                    return "";
            }
        }
        private void TextBlock_MouseEnter(object sender, MouseEventArgs e)
        {
            // Bloquear o timer de fechar o PopUp
            timerPopUp.Stop();

            // Mostrar o Popup
            PopInfo.IsOpen = true;
        }

        /// <summary>
        /// Leaving the label closes the popup at once instead of waiting for the timer.
        /// </summary>
        private void TextBlock_MouseLeave(object sender, MouseEventArgs e)
        {
            // fechar o PopUp
            PopInfo.IsOpen = false;
        }

        private void cbTipoVisitante_LostFocus(object sender, RoutedEventArgs e)
        {
            // The popup is also closed when the type combo loses focus, so it doesn't stay open
            // after the user moves on.
            PopInfo.IsOpen = false;
        }
    }
}
