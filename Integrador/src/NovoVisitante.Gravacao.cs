/*
 * Saves the visitor form, validates it and registers a visitor's entry, and reacts to changes in
 * the destination and visitor type combos. The access button runs the checks in a fixed order:
 * ValidarCampos, then ValidarRegraDeNegocio, then a reservation check, then RegistrarSaida. After
 * that it saves the data with salvarApenasDados set to true, registers the access and runs
 * TratarListaNegra. The methods share window state: Visitante, Autorizacao, destinoSelecionado,
 * caminhoNovaFoto, listaBuscaDestino and credencialControl. Each step reads what the earlier steps
 * left in that state. Visitante is replaced after every save and every access, so later steps work
 * on the stored record rather than the one first loaded.
 */
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using MiveMex.Support;
using Integrador.Connectivity.SignalR.Hub;
using Integrador.Controller;
using Integrador.Model;
using Integrador.Utility;
using Integrador.Utility.IntegradorException;
using Integrador.View.Control;
using Integrador.View;
using Integrador.Connectivity.SignalR.Client;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using VisitanteTipo = MiveMex.DB.Model.VisitanteTipo;
using Integrador.Connectivity.SignalR;
using MiveMex.Model.Modulo;
using System.Windows.Controls.Primitives;
using System.Runtime.InteropServices;
using Combo = Integrador.Utility.Combo;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;

namespace Integrador
{
    /// <summary>
    /// Interação lógica para NovoVisitante.xam
    /// </summary>
    public partial class NovoVisitante : Window
    {
        /// <summary>
        /// Returns true when the controller stored the record; returns false after showing an error
        /// message. The returned record replaces Visitante, so a second call edits the same visitor
        /// instead of creating one.
        /// </summary>
        public bool SalvarRegistroVisitante(bool salvarApenasDados = false)
        {
            // Captured before Visitante is overwritten, so the log can tell a new visitor from an
            // edit.
            bool isNewVisitorDefined = Visitante == null;
            // An empty or unparseable birth date is sent as null rather than failing the save.
            bool tryParseDataNascimento = DateTime.TryParse(mtbDataNascimento.Text, out DateTime dataNascimento);
            // Runs before the try block; with no new photo it returns null, and on a client
            // machine it only starts the upload without waiting for it.
            var caminho_nova_foto = SalvarFoto(); //foto salva até existir no banco (não retornar caminho apontando para servidor, pois o visitante não terá o arquivo correspondente)
            using (var ctx = new IntegradorDbContext())
            {
                try
                {
                    // A null Visitante gives a null id, which marks a new record. int.Parse and
                    // the ToString calls on the type and document combos throw when nothing is
                    // selected, and that lands in the generic catch below.
                    Visitante = VisitanteController.SalvarRegistroVisitante(Visitante?.id_local,
                        int.Parse(cbTipoVisitante.SelectedValue.ToString()),
                        cbTipoDocumento.SelectedValue.ToString(),
                        tbDocumento.Text,
                        cbEstado.SelectedValue?.ToString(),
                        cbPais.SelectedValue?.ToString(),
                        tbNome.Text,
                        tbEmpresa.Text,
                        tbEmail.Text,
                        tbTelefone.Text,
                        tbObservacaoMorador.Text,
                        tbAnotacaoPortaria.Text,
                        tbEndereco.Text,
                        tbNumero.Text,
                        tbBairro.Text,
                        tbCep.Text,
                        cbEstadoEnd.SelectedValue?.ToString(),
                        tbCidade.Text,
                        tbComplementoEndereco.Text,
                        tbComplemento1.Text,
                        tbComplemento2.Text,
                        tryParseDataNascimento ? (DateTime?)dataNascimento : null,
                        caminho_nova_foto,
                        tbPlaca.Text,
                        tbMarcaModelo.Text,
                        tbVeiculoCor.Text,
                        destinoSelecionado,
                        this.Autorizacao?.id_local, //id do dono da autorização
                        GlobalVariables.PessoaLogada?.pessoa
                    );
                    //altera destino após salvar a visita já que a validação de alteração de destino é se tem ocorrência em aberto e a visitante id pode ser diferente sendo que o visitante está na lista de visitantes
                    this.credencialControl.SetOrigem(Visitante, this.Autorizacao);
                    // The destination is changed only while a visit is open, using the
                    // credential's validity. GetDtValidade().Value throws when no validity is set,
                    // and that is caught as a generic save error.
                    if (Visitante.VisitaEmAberto())
                    {
                        VisitanteController.EditVisitanteDestinoFromBusca(
                            Visitante.id_local,
                            destinoSelecionado,
                            credencialControl.GetDtValidade().Value);
                    }
                    // When called with true, as the access button does, device handling runs as
                    // part of the save.
                    if (salvarApenasDados)
                    {
                        credencialControl.GerenciarDispositivos();
                    }

                    // Failures while logging are swallowed here, so a successful save still
                    // returns true.
                    try
                    {
                        // The new snapshot becomes the baseline, so the next log compares against
                        // what was just saved.
                        List<Tuple<string, string, string>> novoEstado = CapturarEstadoFormulario();
                        RegistrarLogSalvarVisitante(novoEstado, isNewVisitorDefined);
                        estadoOriginalFormulario = novoEstado;
                    }
                    catch (Exception ex)
                    {
                        LogManager.AddLogExcecao(null, "Erro ao registrar log de salvar visitante", ex);
                    }
                    novoGeral = false;
                    return true;
                }
                catch (Utility.IntegradorException.VisitanteDestinoException)
                {
                    // A destination conflict gets its own message; the warning log is written only
                    // when someone is logged in.
                    if (GlobalVariables.PessoaLogada != null)
                        LogManager.Add(ModuloTipo.Modulo_NENHUM, Util.GetIPMachine(), LogTipo.Aviso, "Tentativa de alterar destino de visitante - por " + GlobalVariables.PessoaLogada.nome + ", visitante " + tbNome.Text + " com documento " + tbDocumento.Text + " e com unidade de destino " + cbDestino.Text);
                    MessageBoxPersonalizada.Show(this, "Não é possível alterar o destino de um visitante com visita ativa. Encerre o acesso para alterar o destino", "Erro ao salvar visitante", "error", "OK");
                }
                catch (Exception ex)
                {
                    LogManager.AddLogExcecao(null, "Erro ao salvar visitante", ex);
                    MessageBoxPersonalizada.Show(this, "Não foi possível salvar o visitante. Tente novamente ou entre em contato com o suporte.", "Não foi possível registrar o visitante", "error", "OK", ex);
                }
            }
            // Reached only after one of the catch blocks has shown its message.
            return false;
        }
        /// <summary>
        /// Runs the checks in order and stops at the first failure with a message; returns true
        /// only when all pass. With salvarApenasDados set, the photo, destination and new-device
        /// checks are relaxed. The context is used for the type and unit lookups.
        /// </summary>
        private bool ValidarCampos(bool salvarApenasDados = false)
        {
            using (var ctx = new IntegradorDbContext())
            {
                // The control list is rebuilt before each validation, so it reflects the current
                // state of the form.
                MontarControlsValidation();
                if (!Validation.Validate(ref controlsValidation))
                {
                    if(!string.IsNullOrWhiteSpace(credencialControl.cbTipoDispositivo.SelectedValue?.ToString()))
                    {
                        // The serial field is highlighted for device type 3, or for type 6 with an
                        // empty serial. This happens only inside the general failure branch.
                        if (int.Parse(credencialControl.cbTipoDispositivo.SelectedValue.ToString()) == 3 || (int.Parse(credencialControl.cbTipoDispositivo.SelectedValue.ToString()) == 6 && string.IsNullOrWhiteSpace(credencialControl.tbSerial.Text)))
                        {
                            credencialControl.bdSerial.BorderThickness = new Thickness(2);
                            credencialControl.bdSerial.BorderBrush = new SolidColorBrush((Color)(ColorConverter.ConvertFromString("#FC6868")));
                        }
                    }

                    // Generic field failures show the inline error panel rather than a message
                    // box.
                    spMensagemErro.Visibility = Visibility.Visible;
                    return false;
                }

                // Dates before 1 January 1900 are rejected; an unparseable date passes this check
                // and is saved as null.
                if (DateTime.TryParse(mtbDataNascimento.Text, out DateTime dataNascimento)
                    && dataNascimento < new DateTime(1900, 1, 1))
                {
                    MessageBoxPersonalizada.Show(this, "Data de nascimento inválida.", "Erro", "error", "OK");
                    return false;
                }

                // A facial credential needs a photo. The new photo is used first, then the stored
                // visitor photo, then the authorization photo. For example, with no new photo and
                // no visitor photo, an authorization with a photo still passes.
                if (!string.IsNullOrWhiteSpace(credencialControl.cbTipoDispositivo.SelectedValue?.ToString()))
                {
                    if (int.Parse(credencialControl.cbTipoDispositivo.SelectedValue?.ToString()) == (int)TipoDispositivo.FACIAL)
                    {
                        string caminhoFoto = caminhoNovaFoto ?? Visitante?.foto;

                        if (string.IsNullOrWhiteSpace(caminhoFoto))
                        {
                            if (string.IsNullOrWhiteSpace(Autorizacao?.foto) && !salvarApenasDados)
                            {
                                MessageBoxPersonalizada.Show(this, "É necessário cadastrar uma foto para o visitante", "Erro", "error", "OK");
                                return false;
                            }
                        }
                    }
                }

                int? tipoSelecionado = cbTipoVisitante.SelectedValue != null ? (int?)int.Parse(cbTipoVisitante.SelectedValue.ToString()) : null;
                // Ordering by ativo descending prefers an active row when several rows share the
                // type id. A missing row is reported as "desconhecido".
                var tipoAtual = (from x in ctx.VisitanteTipo where x.visitante_tipo == tipoSelecionado && x.condominio_id == GlobalVariables.ID_CONDOMINIO orderby x.ativo descending select new { x.ativo, x.nome }).FirstOrDefault();
                if (tipoAtual == null || tipoAtual.ativo == false)
                {
                    string tipoInativo = tipoAtual?.nome ?? "desconhecido";
                    MessageBoxPersonalizada.Show(this, $"O tipo {tipoInativo} não está mais ativo para cadastro. Por favor, selecione um tipo diferente para este registro.", "Tipo não existe", "error", "OK");
                    return false;
                }
                // A blacklist type is refused even though it may be active.
                if (tipoSelecionado == GlobalVariables.VISITANTE_TIPO_LISTA_NEGRA_ID)
                {
                    MessageBoxPersonalizada.Show(this, "Não é possível registrar acesso para um visitante na lista negra", "Não foi possível registrar acesso", "error", "OK");
                    return false;
                }

                // Only unit destinations are checked again against the active units; condominium
                // and area destinations are not.
                if (destinoSelecionado?.Tipo == VisitanteHelper.BuscaTipo.UNIDADE)
                {
                    var unidade = ctx.Unidade.FirstOrDefault(x => x.unidade == destinoSelecionado.Id && x.ativo);
                    if (unidade == null)
                    {
                        MessageBoxPersonalizada.Show(this, "Essa unidade não está mais ativa, selecione outra unidade.", "Erro", "error", "OK");
                        return false;
                    }
                }

                // The CPF is validated on its digits only, so punctuation typed in the field does
                // not matter.
                if (cbTipoDocumento.SelectedValue != null
                    && cbTipoDocumento.SelectedValue.ToString() == "cpf"
                    && !Util.ValidarCPF(Util.GetOnlyNumbers(tbDocumento.Text)))
                {
                    MessageBoxPersonalizada.Show(this, "Número de CPF não corresponde a um número de CPF valido", "CPF invalido", "error", "OK");
                    return false;
                }
                if (!string.IsNullOrWhiteSpace(tbTelefone.Text))
                {
                    string telefone = Util.GetOnlyNumbers(tbTelefone.Text);
                    // Digits must number 10 or 11, so "(11) 98765-4321" (11 digits) passes and
                    // "1234-5678" (8 digits) fails. An empty phone field skips the check.
                    if (!string.IsNullOrWhiteSpace(telefone) && telefone.Length > 0 && telefone.Length != 10 && telefone.Length != 11)
                    {
                        MessageBoxPersonalizada.Show(this, "Número de telefone inválido ou incompleto.", "Telefone inválido", "error", "OK");
                        return false;
                    }
                }

                // Country and state are each required only while their combo is enabled.
                if (cbPais.IsEnabled || cbEstado.IsEnabled)
                {
                    if (cbPais.SelectedValue == null || string.IsNullOrEmpty(cbPais.SelectedValue.ToString()))
                    {
                        if (cbPais.IsEnabled)
                        {
                            MessageBoxPersonalizada.Show(this, "Selecione o País", "Não foi possível salvar", "error", "OK");
                            return false;
                        }
                    }
                    if (cbEstado.SelectedValue == null || string.IsNullOrEmpty(cbEstado.SelectedValue.ToString()))
                    {
                        if (cbEstado.IsEnabled)
                        {
                            MessageBoxPersonalizada.Show(this, "Selecione o estado", "Não foi possível salvar", "error", "OK");
                            return false;
                        }
                    }
                }

                // The document must keep at least one letter or digit, so "---" is rejected.
                string docTratado = Util.GetAlphanumeric(tbDocumento.Text);
                if (string.IsNullOrWhiteSpace(docTratado))
                {
                    MessageBoxPersonalizada.Show(this, "Documento inválido", "Não foi possível salvar", "error", "OK");
                    return false;
                }
                if (destinoSelecionado == null && !salvarApenasDados)
                {
                    MessageBoxPersonalizada.Show(this, "Selecione o destino", "Não foi possível salvar", "error", "OK");
                    return false;
                }

                // This runs after the photo check, so a facial credential without a photo reports
                // the photo first.
                if (!string.IsNullOrEmpty(credencialControl.cbTipoDispositivo.SelectedValue?.ToString()) && int.Parse(credencialControl.cbTipoDispositivo.SelectedValue.ToString()) == (int)TipoDispositivo.FACIAL && !GlobalVariables.FACIAL_ATIVO)
                {
                    MessageBoxPersonalizada.Show(this, "Credencial facial não configurada para cadastro", "Credencial não disponível", "error", "OK");
                    return false;
                }

                // Digits and symbols in the name are allowed only when the document type is "pr".
                if (!Util.SomenteLetras(tbNome.Text) && cbTipoDocumento.SelectedValue?.ToString() != "pr")
                {
                    MessageBoxPersonalizada.Show(this, "O nome não está no formato correto, números ou caracteres especiais não são permitidos", "Nome inválido", "error", "OK");
                    return false;
                }

                // The access button calls with the default false, so the new-device fields are
                // validated on that path.
                if (!salvarApenasDados && !credencialControl.ValidarCamposCadastroNovoDisp())
                    return false;

                return true;
            }
        } 
        /// <summary>
        /// Applies only when an authorization exists and no visitor is loaded. The expiry check
        /// comes first; when it fires, the user's Yes/No answer is returned and the start check is
        /// skipped. For example, with dt_fim at 10:00 and the time now 11:00, the user is asked,
        /// and No stops the access.
        /// </summary>
        private bool ValidarRegraDeNegocio()
        {
            if (Autorizacao != null && Visitante == null)
                if (Autorizacao.dt_fim < DateTime.Now)
                    return MessageBoxPersonalizada.Show(this,
                        "Foi encontrada uma autorização para este visitante, porém ela está vencida.\r\n" +
                       string.Format("O prazo de validade terminou em {0:dd/MM} às {1:HH:mm}.", Autorizacao.dt_fim, Autorizacao.dt_fim) + "\r\n\r\n" +
                       "Deseja registrar o acesso mesmo assim?",
                        "ACESSO NÃO AUTORIZADO!",
                        "warning",
                        "YesNo")
                    == MessageBoxResult.Yes;

            if (Autorizacao != null && Visitante == null)
                if (Autorizacao.dt_inicio > DateTime.Now)
                    return MessageBoxPersonalizada.Show(this,
                        string.Format("Existe uma autorização de acesso para este visitante, porém ela ainda não está válida.\r\n" +
                        "\r\n" +
                        "Início: {0:dd/MM} às {1:HH:mm}.\r\n" + "\r\n" +
                        "Deseja registrar o acesso mesmo assim?", Autorizacao.dt_inicio, Autorizacao.dt_inicio),
                        "Atenção",
                        "warning",
                        "YesNo")
                    == MessageBoxResult.Yes;
            // No authorization, a loaded visitor, or an authorization within its period proceeds
            // without asking.
            return true;
        }

        /// <summary>
        /// Returns silently when no visitor has been saved, so it must follow
        /// SalvarRegistroVisitante. Item1 of the controller result is the occurrence; a non-null
        /// Item2 triggers writing to the equipment. Null values of visitante_tipo_id or
        /// PessoaLogada throw, and the catch reports that as an error.
        /// </summary>
        public void RegistrarAcesso(int? areaId)
        {
            try
            {
                if (Visitante == null) return;

                // The stored type is checked, not the combo value, so a record that is already
                // blacklisted is refused.
                if (Visitante.visitante_tipo_id == GlobalVariables.VISITANTE_TIPO_LISTA_NEGRA_ID)
                {
                    MessageBoxPersonalizada.Show(this, "Não é possível registrar acesso para um visitante na lista negra", "Não foi possível registrar acesso", "error", "OK");
                    return;
                }

                var resp = VisitanteController.RegistrarAcesso(
                    Visitante.id_local,
                    Visitante.visitante_tipo_id.Value,
                    destinoSelecionado,
                    tbAutorizadoPor.Text,
                    DateTime.Now,
                    credencialControl.GetDtValidade(),
                    null,
                    GlobalVariables.PessoaLogada.pessoa,
                    areaId,
                    null, listModulosIdsExtras
                );

                // The status text is built from the last-visit fields of the visitor attached to
                // the returned occurrence.
                tbStatusH.Text = GetInfoStatusFromVisitante(resp.Item1.visitante.ult_visita_finalizada, resp.Item1.visitante.ult_visita_dt_fim, Visitante.visitante_tipo_id);
                Ocorrencia = resp.Item1;

                if (Visitante != null)
                {
                    using (var ctx = new IntegradorDbContext())
                    {
                        // The record is reloaded from a fresh context so the credential control
                        // sees the state after the access. If no row is found, SetOrigem receives
                        // null.
                        Visitante = ctx.Visitante.FirstOrDefault(x => x.id_local == Visitante.id_local);
                        credencialControl.SetOrigem(Visitante, this.Autorizacao);
                    }
                }

                if (GlobalVariables.PessoaLogada != null)
                    LogManager.Add(ModuloTipo.Modulo_NENHUM, Util.GetIPMachine(), LogTipo.Sistema, "Registro de entrada de visitante - " + GlobalVariables.PessoaLogada.nome + " registrou o acesso do visitante " + tbNome.Text + " com documento " + tbDocumento.Text + " e com destino a unidade " + cbDestino.Text);

                if (resp.Item2 != null)
                {
                    credencialControl.GerenciarEscritaEquipamento();
                }

                // The buttons are refreshed once the occurrence and the visitor have changed.
                TrataBotoes();
            }
            catch (Exception ex)
            {
                LogManager.AddLogExcecao(null, "Erro ao registrar acesso de visitante", ex);
                MessageBoxPersonalizada.Show(this, "Não foi possível registrar o acesso do visitante. Tente novamente ou entre em contato com o suporte.", "Erro", "error", "OK", ex);
            }
        }

        /// <summary>
        /// Returns the local path of the new photo, or null when there is none. On a non-server
        /// machine it uploads two files in the background. The first is the file name after the
        /// last backslash, with its contents; the second is the same name and path with "_c"
        /// removed. For example, "C:\fotos\123_c.jpg" uploads "123_c.jpg" and "123.jpg".
        /// </summary>
        private string SalvarFoto()
        {
            if (string.IsNullOrWhiteSpace(caminhoNovaFoto))
                return null;

            if (!GlobalVariables.SERVIDOR)
            {
                Task.Factory.StartNew(() =>
                {
                    HubClientController.SalvarImagemString64(caminhoNovaFoto.Split('\\')[caminhoNovaFoto.Split('\\').Length - 1], MiveMex.Util.CreateString64(caminhoNovaFoto));
                    HubClientController.SalvarImagemString64(caminhoNovaFoto.Split('\\')[caminhoNovaFoto.Split('\\').Length - 1].Replace("_c", ""), MiveMex.Util.CreateString64(caminhoNovaFoto.Replace("_c", "")));
                });
            }

            return caminhoNovaFoto;
        }
        /// <summary>
        /// Any failed check returns before anything is saved. A failed save skips the access, but
        /// the background refresh at the end still runs.
        /// </summary>
        private void btRegistrarAcesso_Click(object sender, RoutedEventArgs e)
        {
            if (!ValidarCampos()) return;
            if (!ValidarRegraDeNegocio()) return;
            var resp = VisitanteHelper.ValidarReserva(credencialControl.GetDtValidade(), Autorizacao, int.Parse(cbTipoVisitante.SelectedValue.ToString()), destinoSelecionado);
            int? reservaId = resp.Item2;
            // Empty text, "Ilimitado" or a number lets the flow continue, so "5" proceeds. Any
            // other text is shown as a warning and stops the access.
            if (!string.IsNullOrEmpty(resp.Item3) && resp.Item3 != "Ilimitado" && !int.TryParse(resp.Item3, out _))
            {
                MessageBoxPersonalizada.Show(this, resp.Item3, "Atenção", "warning", "OK");
                return;
            }

            // RegistrarSaida runs before the save and the new access.
            RegistrarSaida();
            if (SalvarRegistroVisitante(true))
            {
                // The reservation id from ValidarReserva is passed as the areaId argument.
                RegistrarAcesso(reservaId);

                TratarListaNegra();

                // The window closes only when there is no device and no device type is selected;
                // otherwise it stays open for credential work.
                if (Dispositivo == null)
                {
                    if (string.IsNullOrWhiteSpace(credencialControl.cbTipoDispositivo.SelectedValue?.ToString()))
                    {
                        Close();
                    }
                }
            }
            // Runs on a thread-pool thread, so VisitanteCadastrado subscribers are not on the UI
            // thread.
            Task.Factory.StartNew(() =>
            {
                VisitanteCadastrado?.Invoke();
                IntegradorHub.CarregarStatusVisitantes();
            });

        }
        /// <summary>
        /// One-shot: the timer is handed to GerarMsgVisitanteTipo, and this handler stops it and
        /// hides the popup.
        /// </summary>
        private void TimerPopUp_Tick(object sender, EventArgs e)
        {
            timerPopUp.Stop();
            PopInfo.IsOpen = false;
        }
        private void cbDestino_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Refreshes listaBuscaDestino by reference; the selection handler below reads that
            // list.
            VisitanteHelper.BuscarDestinoDaOcorrencia(ref cbDestino, IsLoaded, ref listaBuscaDestino, Util.GetCondominioSelecionado(cbCondominio), false);
        }

        private void CbDestino_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A cleared selection leaves no destination. The destination is looked up in the
            // current search results.
            destinoSelecionado = cbDestino.SelectedValue == null ? null : listaBuscaDestino.FirstOrDefault(x => x.Id == int.Parse(cbDestino.SelectedValue.ToString()));
            if (destinoSelecionado == null) return;
            // The contacts button is shown only for destinations that are neither a condominium
            // nor an area, such as units.
            if (destinoSelecionado.Tipo == VisitanteHelper.BuscaTipo.CONDOMINIO || destinoSelecionado.Tipo == VisitanteHelper.BuscaTipo.AREA)
                btContatos.Visibility = Visibility.Hidden;
            else
                btContatos.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Casts tipo to int, so a boxed value of any other type throws. When the type or its group
        /// is missing, the manufacturers and TipoVisitante keep their previous values.
        /// </summary>
        void CarregarTipo(object tipo)
        {
            if (tipo == null) return;
            using (var ctx = new IntegradorDbContext())
            {
                var visitanteTipo = ctx.VisitanteTipo.FirstOrDefault(x => x.visitante_tipo == ((int)tipo) && x.condominio_id == GlobalVariables.ID_CONDOMINIO);
                Grupo grupo = null;
                if (visitanteTipo != null)
                {
                    grupo = ctx.Grupo.FirstOrDefault(x => x.grupo == visitanteTipo.grupo);
                    if (grupo != null)
                    {
                        credencialControl.SetCadastradoraFabricante((EquipamentoFabricante)grupo.cadastradora_fabricante);
                        credencialControl.SetEquipamentoFabricante((EquipamentoFabricante)grupo.equipamento_fabricante);
                    }
                    TipoVisitante = visitanteTipo;
                }
            }
        }
        private void CbTipoVisitante_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 0 is treated like no selection: the info icon is hidden and nothing else
            // happens.
            if (cbTipoVisitante.SelectedIndex <= 0)
            {
                infoIcon.Visibility = Visibility.Hidden;
                return;
            }

            infoIcon.Visibility = Visibility.Visible;

            CarregarTipo(Combo.GetNewSelectedValue(e.AddedItems));
            using (var ctx = new IntegradorDbContext())
            {
                tipoVisitante = Combo.GetNewSelectedValue(e.AddedItems);
                var visitanteTipo = ctx.VisitanteTipo.FirstOrDefault(x => x.visitante_tipo == tipoVisitante && x.condominio_id == GlobalVariables.ID_CONDOMINIO);
                if (visitanteTipo == null) return;

                bool isSameTipo = Visitante != null
                                  && Visitante.VisitaEmAberto()
                                  && Visitante.visitante_tipo_id == visitanteTipo.visitante_tipo;
                // The validity comes from the authorization end when there is one. Otherwise, for
                // a visitor with an open visit of the same type, it comes from the latest device.
                // In every other case it comes from the type's default.
                if (Autorizacao != null && Autorizacao.dt_fim != null)
                {
                    credencialControl.SetDtValidade(Autorizacao.dt_fim);
                }
                else
                {
                    if (isSameTipo)
                    {
                        var dispositivos = credencialControl.GetDispositivosDb(ctx);
                        if (dispositivos.Any())
                        {
                            // The latest device is the one with the greatest insert or update
                            // time. Max skips nulls, so insert 10:00 with update null ranks as
                            // 10:00.
                            credencialControl.SetDtValidade(dispositivos.OrderByDescending(x => new DateTime?[] { x.dt_insert, x.dt_update }.Max()).FirstOrDefault().dt_fim);
                        }
                        else
                        {
                            VisitanteHelper.DefinirValidade((Style)FindResource("tbStyleDisable"), ref credencialControl.dtValidade, visitanteTipo);
                        }
                    }
                    else
                    {
                        VisitanteHelper.DefinirValidade((Style)FindResource("tbStyleDisable"), ref credencialControl.dtValidade, visitanteTipo);
                    }
                }
            }
            VisitanteHelper.GerarMsgVisitanteTipo(tipoVisitante, tbInfoTipo, infoIcon, PopInfo, timerPopUp);

            TrataBotoes();
        }
        /// <summary>
        /// Forwards the capture result to the biometric window's control; novaBioJanela must
        /// already exist when this is called.
        /// </summary>
        public void FinalizarCapturaBiometria(long user_id, string templateImage64)
        {
            novaBioJanela.ucCadastroBio.FinalizarCapturaBiometria(user_id, templateImage64);
        }
    }
}
