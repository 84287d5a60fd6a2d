/*
 * Fills the NovoVisitante form from either a stored visitor or an access authorization, and
 * manages the Destinos tab's list and its row delete button. CarregarVisitante reads the visitor's
 * open occurrence, active authorization and last visit from the database, then fills the
 * destination, header, personal fields and photo. CarregarAutorizacaoAcesso fills the same
 * controls from the Autorizacao record and then reports the authorization status through
 * TratarMensagemCadastro. Both write the shared destinoSelecionado and documentoAlterado fields.
 * The Destinos handlers reload the list and then set column widths, and deleting a destination
 * reloads Visitante before calling CarregarVisitante again.
 */
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
using MiveMex.Enumeration;
using MiveMex.Model;
using Integrador.Controller;
using Integrador.Utility;
using Integrador.View.Control;
using static Integrador.View.VisitanteHelper;
using System;
using System.Data.Entity;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Integrador
{
    /// <summary>
    /// Lógica interna para NovoVisitante.xaml
    /// </summary>
    public partial class NovoVisitante : Window
    {
        /// <summary>
        /// Expects Visitante to be loaded already. It reads related rows through a single context,
        /// so navigation properties such as unidade.bloco are read while that context is still
        /// open.
        /// </summary>
        private void CarregarVisitante()
        {
            // With no visitor, no control is changed.
            if (Visitante == null)
                return;

            using (var db = new IntegradorDbContext())
            {
                //Verificar se existe ocorrencia ativa para o visitante
                Ocorrencia = db.Ocorrencia.FirstOrDefault(x => x.visitante_id_local == Visitante.id_local
                     && x.finalizada == false && x.dt_saida == null);

                // This is the active authorization used below for the credential validity, the
                // authorizer's name and the intercom field.
                var autorizacao = db.AutorizacaoAcesso.FirstOrDefault(x => x.visitante_id_local == Visitante.id_local
                    && x.ativo == true);

                var zonas = db.ZonaTempo.Where(x => x.visitante_id_local == Visitante.id_local).ToList();

                var visitanteTipoId = Visitante.visitante_tipo_id;

                // The form is prefilled with the last destination only when the last visit is
                // still open or CARREGA_ULTIMA_VISITA is set. Otherwise the fields are cleared,
                // and only the credential validity is taken from the authorization.
                if (Visitante.ult_visita_finalizada == false || GlobalVariables.CARREGA_ULTIMA_VISITA)
                {
                    // A value of 0 means no unit or condominium was found, and the branches below
                    // test for it.
                    int condominioId = 0;
                    int unidadeId = 0;

                    //Carrega a ultima visita
                    if (Visitante.ultima_visita_unidade_id == null && Visitante.ultima_visita_condominio_id == null)
                    {
                        // Nenhuma visita registrada — usa a unidade da ocorrência mais recente
                        unidadeId = db.Ocorrencia
                            .Where(x => x.visitante_id_local == Visitante.id_local)
                            .OrderByDescending(x => new[] { x.dt_chegada, x.dt_saida }.Max())
                            .Select(x => x.unidade_id)
                            .FirstOrDefault() ?? 0;
                    }
                    else
                    {
                        // For example, a last visit with no unit and condominium 3 gives unidadeId
                        // 0 and condominioId 3, so only the condominium branch below fills the
                        // destination.
                        unidadeId = Visitante.ultima_visita_unidade_id ?? 0;
                        condominioId = Visitante.ultima_visita_condominio_id ?? 0;
                    }

                    //Fallback
                    if (unidadeId == 0)
                        unidadeId = Visitante.ultima_visita_unidade_id ?? 0;

                    // For example, a last visit to unit 15 gives unidadeId 15, so the unit branch
                    // runs and the condominium branch is skipped.
                    if (unidadeId > 0)
                    {
                        //Carrega unidade e selecione o condominio e destino
                        var unidade = db.Unidade.FirstOrDefault(x => x.unidade == unidadeId);

                        // The combo box gets the visitor's own condominium_id, not the
                        // condominioId computed above.
                        cbCondominio.SelectedValue = Visitante.condominio_id;

                        if (unidade != null)
                        {
                            cbDestino.Text = unidade.nome + " - " + unidade.bloco.nome;
                            cbDestino.IsDropDownOpen = false;

                            // destinoSelecionado holds the destination the form works with.
                            // Filling it here means the user does not have to search for the
                            // destination again.
                            destinoSelecionado = new BuscaDestinoItem()
                            {
                                Id = unidadeId,
                                Nome = unidade.nome + " - " + unidade.bloco.nome,
                                Tipo = BuscaTipo.UNIDADE,
                                Unidade = unidade.unidade,
                                UnidadeStatus = unidade.status
                            };
                        }
                    }

                    // When the unit came from the occurrence lookup, condominioId is still 0, so
                    // this branch never runs on that path. A condominium no longer present leaves
                    // the destination unset, as a missing unit does above.
                    if (condominioId > 0 && unidadeId == 0 && db.Condominio.Any(x => x.condominio == condominioId))
                    {
                        // The Any check above ensures this row exists, so condominio is not null
                        // on the next lines.
                        var condominio = db.Condominio.FirstOrDefault(x => x.condominio == condominioId);
                        cbCondominio.SelectedValue = condominio.condominio;
                        cbDestino.Text = condominio.nome;
                        cbDestino.IsDropDownOpen = false;

                        destinoSelecionado = new BuscaDestinoItem()
                        {
                            Id = condominioId,
                            Nome = condominio.nome,
                            Tipo = BuscaTipo.CONDOMINIO
                        };
                    }
                }
                else
                {
                    // A date of validity is set only when the end date has not passed yet. Without
                    // an end date, or with a past one, the credential control keeps its own
                    // validity.
                    if (autorizacao != null && autorizacao.ativo)
                    {
                        //Atualizar dtValidade do componente de credencial
                        if (autorizacao.dt_fim != null && autorizacao.dt_fim >= DateTime.Now)
                            credencialControl.SetDtValidade(autorizacao.dt_fim.Value);
                    }

                    LimpasCampos();
                }

                // set autorizado_por
                if (Ocorrencia != null && !string.IsNullOrEmpty(Ocorrencia.autorizado_por))
                {
                    // The name stored on the open occurrence takes priority over the
                    // authorization's person.
                    tbAutorizadoPor.Text = Ocorrencia.autorizado_por;
                }
                // se não, tenta a partir da autorização
                else if (autorizacao != null && autorizacao.pessoa != null)
                {
                    // Only an active person's name is used. If none is found, the text box gets
                    // null.
                    var autorizPessoa = db.Pessoa
                        .Where(x => x.pessoa == autorizacao.pessoa && x.ativo == true)
                        .Select(x => x.nome)
                        .FirstOrDefault();
                    tbAutorizadoPor.Text = autorizPessoa;
                }

                if (autorizacao != null)
                {
                    // When INTERFONAR is off, the field shows "---". Otherwise only an explicit
                    // false shows "Não".
                    if (!GlobalVariables.INTERFONAR)
                        tbInterfonar.Text = "---";
                    else
                        tbInterfonar.Text = autorizacao.interfonar == false ? "Não" : "Sim";
                }

                //Carregar cabeçalho
                if (Visitante.ultima_visita_unidade_id != null)
                {
                    // This only looks up the unit; the date is appended below.
                    var unidade = db.Unidade.FirstOrDefault(x => x.unidade == Visitante.ultima_visita_unidade_id);

                    // Header reads "block-unit", the reverse order of the destination text ("unit
                    // - block"). A last-visit unit no longer present gets no header.
                    if (unidade != null)
                        tbPeriodoH.Text = unidade.bloco.nome + "-" + unidade.nome;
                }

                // The end date is used, falling back to the start date, in general "G" format for
                // the current culture. For example, block "A" and unit "101" give "A-101", then "
                // - " and the date. With no last-visit unit, the text is appended to whatever
                // tbPeriodoH already held.
                if (Visitante.ult_visita_dt_fim != null || Visitante.ult_visita_dt_ini != null)
                {
                    tbPeriodoH.Text += " - " + (Visitante.ult_visita_dt_fim ?? Visitante.ult_visita_dt_ini).Value.ToString("G");
                }
                else if (Visitante.ultima_visita_condominio_id != null)
                {
                    // The condominium name replaces the header text when the visitor has no
                    // last-visit dates.
                    var nomeCondominio = db.Condominio.Where(x => x.condominio == Visitante.ultima_visita_condominio_id).Select(x => x.nome).FirstOrDefault();

                    tbPeriodoH.Text = nomeCondominio;

                    if (Visitante.ult_visita_dt_fim != null || Visitante.ult_visita_dt_ini != null)
                    {
                        tbPeriodoH.Text += " - " + (Visitante.ult_visita_dt_fim ?? Visitante.ult_visita_dt_ini).Value.ToString("G");
                    }
                }
                else
                {
                    // Hidden keeps the space these controls take up in the layout. The header grid
                    // itself is still shown below.
                    tbPeriodoHTitulo.Visibility = Visibility.Hidden;
                    tbPeriodoH.Visibility = Visibility.Hidden;
                }

                if (Visitante.documento_tipo != null)
                {
                    // adiciona o item do documento sem chamar o evento
                    cbTipoDocumento_addItem(Visitante.documento_tipo);
                }

                // The header is shown whichever branch above ran.
                gHeader.Visibility = Visibility.Visible;
                tbStatusH.Text = GetInfoStatusFromVisitante(Visitante.ult_visita_finalizada, Visitante.ult_visita_dt_fim, Visitante.visitante_tipo_id);
                tbTipoH.Text = "Visitante";
                tbPeriodoHTitulo.Text = "Últ. visita:";

                //Carrega os demais campos
                cbTipoDocumento.SelectedValue = Visitante.documento_tipo?.ToLower();
                // The flag is set after tbDocumento is filled, so it reads false once loading
                // ends.
                tbDocumento.Text = Visitante.documento;
                documentoAlterado = false;
                cbEstado.SelectedValue = Visitante.documento_uf_id;
                cbTipoVisitante.SelectedValue = visitanteTipoId;
                tbEmpresa.Text = Visitante.empresa;
                tbNome.Text = Visitante.nome;
                cbPais.SelectedValue = Visitante.pais_id;
                // Only the digits of the stored phone number are put in the box.
                tbTelefone.Text = Integrador.Utility.Util.GetOnlyNumbers(Visitante.telefone1);
                tbEmail.Text = Visitante.email;
                tbMarcaModelo.Text = Visitante.veiculo_marca_modelo;
                tbPlaca.Text = Integrador.Utility.Util.FormatarPlaca(Visitante.veiculo_placa);
                tbVeiculoCor.Text = Visitante.veiculo_cor;
                tbAnotacaoPortaria.Text = Visitante.obs_portaria;
                tbObservacaoMorador.Text = Visitante.obs_morador;
                // The dd/MM/yyyy text matches the day-first order of the masked birth date box.
                if (Visitante.dt_nascimento != null)
                    mtbDataNascimento.Text = Visitante.dt_nascimento.Value.ToString("dd/MM/yyyy");

                tbEndereco.Text = Visitante.endereco;
                tbNumero.Text = Visitante.endereco_numero;
                tbBairro.Text = Visitante.endereco_bairro;
                tbCep.Text = Visitante.endereco_cep;
                cbEstadoEnd.SelectedValue = Visitante.endereco_estado;
                tbCidade.Text = Visitante.endereco_cidade;
                tbComplemento1.Text = Visitante.endereco_observacao1;
                tbComplemento2.Text = Visitante.endereco_observacao2;
                tbComplementoEndereco.Text = Visitante.endereco_complemento;

                // foto is only checked for content. The image path is resolved from the visitor's
                // id_local, and the default photo is used when no path comes back.
                if (!string.IsNullOrWhiteSpace(Visitante.foto))
                {
                    var imgCaminho = GaleriaRepository.GetImagePath(null, Visitante.id_local, null, false);

                    if (imgCaminho != null)
                    {
                        imFoto.ImageSource = ImageUtils.CarregarBitmapSeguro(imgCaminho);
                    }
                    else
                    {
                        imFoto.ImageSource = ImageUtils.CarregarBitmapSeguro(GlobalVariables.FOTO_PADRAO_VISITANTE);
                    }
                }
                else
                {
                    //Carregar imagem padrao
                    imFoto.ImageSource = ImageUtils.CarregarBitmapSeguro(GlobalVariables.FOTO_PADRAO_VISITANTE);
                }
            }
        }

        /// <summary>
        /// Expects Autorizacao to be set, as there is no null check. The form is filled first and
        /// the status message comes last, so the early returns below only skip the remaining
        /// message handling.
        /// </summary>
        private void CarregarAutorizacaoAcesso()
        {
            using (var db = new IntegradorDbContext())
            {
                if (Autorizacao.documento_tipo != null)
                {
                    // adiciona o item do documento sem chamar o evento
                    cbTipoDocumento_addItem(Autorizacao.documento_tipo);
                }

                tbNome.Text = Autorizacao.nome;

                // documento_tipo is used here with its stored case.
                cbTipoDocumento.SelectedValue = Autorizacao.documento_tipo;
                tbDocumento.Text = Autorizacao.documento;
                documentoAlterado = false;

                tbObservacaoMorador.Text = Autorizacao.observacao;

                if (!GlobalVariables.INTERFONAR)
                    tbInterfonar.Text = "---";
                else
                    tbInterfonar.Text = Autorizacao.interfonar == false ? "Não" : "Sim";

                // Without an end date the validity is left to the visitor type, as in TratarTipoSelecionado.
                if (Autorizacao.dt_fim != null)
                    credencialControl.SetDtValidade(Autorizacao.dt_fim.Value);

                tbMarcaModelo.Text = Autorizacao.veiculo_marca_modelo;
                tbPlaca.Text = Integrador.Utility.Util.FormatarPlaca(Autorizacao.veiculo_placa);
                tbVeiculoCor.Text = Autorizacao.veiculo_cor;

                // The visitor type is locked with the disabled style only when the stored id
                // matches an item in the combo box. If it is set but does not match, the style is
                // left unchanged.
                if (Autorizacao.visitante_tipo_id != null)
                {
                    cbTipoVisitante.SelectedValue = Autorizacao.visitante_tipo_id;

                    if (cbTipoVisitante.SelectedValue != null)
                    {
                        cbTipoVisitante.Style = (Style)FindResource("cbStyleDesabilitado");
                    }
                }
                else
                {
                    cbTipoVisitante.Style = (Style)FindResource("cbStyle");
                }

                gHeader.Visibility = Visibility.Visible;
                tbTipoH.Text = "Autorização de acesso";
                tbStatusH.Text = GetInfoStatusFromAutorizacao(Autorizacao.status);
                tbPeriodoHTitulo.Text = "Período:";
                // Both dates use the default ToString format for the current culture.
                tbPeriodoH.Text = "De " + Autorizacao.dt_inicio.ToString() + " a " + Autorizacao.dt_fim.ToString();
                //Carrega as demais informações de acordo com os dados de autorizacao
                var unidade = db.Unidade.FirstOrDefault(x => x.unidade == Autorizacao.unidade_id);

                // The condominium is selected even when the unit is not found.
                cbCondominio.SelectedValue = Autorizacao.condominio_id;

                if (unidade != null)
                {
                    cbDestino.Text = unidade.nome + " - " + unidade.bloco.nome;
                    cbDestino.IsDropDownOpen = false;

                    destinoSelecionado = new BuscaDestinoItem()
                    {
                        Id = unidade.unidade,
                        Nome = unidade.nome + " - " + unidade.bloco.nome,
                        Tipo = BuscaTipo.UNIDADE,
                        Unidade = unidade.unidade,
                        UnidadeStatus = unidade.status
                    };
                }

                // Unlike CarregarVisitante, this lookup has no active filter, so an inactive
                // person's name is still shown.
                var autorizantePessoa = db.Pessoa.FirstOrDefault(x => x.pessoa == Autorizacao.pessoa);

                if (autorizantePessoa != null)
                {
                    tbAutorizadoPor.Text = autorizantePessoa.nome;
                }
            }

            if (!string.IsNullOrWhiteSpace(Autorizacao.foto))
            {
                // The photo is looked up by the authorization's id_local, passed in the third
                // argument, not by a visitor id.
                var imgCaminho = GaleriaRepository.GetImagePath(null, null, Autorizacao.id_local, false);

                if (imgCaminho != null)
                {
                    imFoto.ImageSource = ImageUtils.CarregarBitmapSeguro(imgCaminho);
                }
                else
                {
                    imFoto.ImageSource = ImageUtils.CarregarBitmapSeguro(GlobalVariables.FOTO_PADRAO_VISITANTE);
                }
            }
            else
            {
                //Carregar imagem padrao
                imFoto.ImageSource = ImageUtils.CarregarBitmapSeguro(GlobalVariables.FOTO_PADRAO_VISITANTE);
            }

            // A validated authorization is only flagged when the current time falls outside its
            // window. A null dt_fim makes the lifted "<" comparison false, so no expiry message
            // appears.
            if (Autorizacao.status == (int)AutorizacaoStatus.VALIDADA)
            {
                MensagemFormularioVisitante msg = new MensagemFormularioVisitante();

                // For example, a start at 14:00 checked at 13:00 gives "válida a partir de 14:00"
                // and stops here.
                if (Autorizacao.dt_inicio > DateTime.Now)
                {
                    msg.Mensagem = string.Format("Atenção - autorização válida a partir de {0:HH:mm}", Autorizacao.dt_inicio);
                    TratarMensagemCadastro(msg);
                    return;
                }
                if (Autorizacao.dt_fim < DateTime.Now)
                {
                    msg.Mensagem = string.Format("Atenção - autorização venceu às {0:HH:mm}", Autorizacao.dt_fim);
                    TratarMensagemCadastro(msg);
                    return;
                }
            }

            // Every status listed below except REVOGADA gets the same non-error message. REVOGADA
            // is the only one marked as an error, and a status not listed here shows no message.
            if (Autorizacao.status != (int)AutorizacaoStatus.VALIDADA)
            {
                MensagemFormularioVisitante msg = new MensagemFormularioVisitante();

                switch (Autorizacao.status)
                {
                    case (int)AutorizacaoStatus.PENDENTE:
                    case (int)AutorizacaoStatus.APROVADA:
                    case (int)AutorizacaoStatus.PRE_VALIDADA:
                    case (int)AutorizacaoStatus.VENCIDA:
                        msg.Mensagem = "Autorização ainda não aprovada";
                        TratarMensagemCadastro(msg);
                        break;
                    case (int)AutorizacaoStatus.REVOGADA:
                        msg.Mensagem = "Autorização revogada";
                        msg.erro = true;
                        TratarMensagemCadastro(msg);
                        break;
                }
            }
        }

        /// <summary>
        /// The list is reloaded first, and then the column widths are set for the filter that is
        /// now checked.
        /// </summary>
        private void RbDestinosFilter_Click(object sender, RoutedEventArgs e)
        {
            LoadDestinos();
            UpdateDestinosStatusColumnVisibility();
        }

        /// <summary>
        /// SelectionChanged is a routed event, so selection changes inside the tab also reach this
        /// handler. The IsSelected check limits reloads to when the Destinos tab is the selected
        /// one. Errors are ignored.
        /// </summary>
        private void TabControlVisitante_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (TabItemDestinos != null && TabItemDestinos.IsSelected)
                {
                    LoadDestinos();
                    UpdateDestinosStatusColumnVisibility();
                }
            }
            catch { }
        }

        /// <summary>
        /// Columns are found by their header text, so renaming a header in the view stops its width
        /// from being set here. A width of 0 hides a column.
        /// </summary>
        private void UpdateDestinosStatusColumnVisibility()
        {
            try
            {
                var gv = gvDestinos;
                if (gv == null) return;

                var statusCol = gv.Columns.FirstOrDefault(c => c.Header != null && c.Header.ToString() == "Status");
                var finalizadoPorCol = gv.Columns.FirstOrDefault(c => c.Header != null && c.Header.ToString() == "Encerrado por");
                bool ativasChecked = rbDestAtivas != null && rbDestAtivas.IsChecked == true;
                if (statusCol != null) statusCol.Width = (rbDestTodos != null && rbDestTodos.IsChecked == true) ? 100 : 0;
                if (finalizadoPorCol != null) finalizadoPorCol.Width = 0;

                // configure actions column visibility: visible only for 'Ativas' mode
                var actionsCol = gv.Columns.FirstOrDefault(c => c.Header != null && c.Header.ToString() == "Ações");
                if (actionsCol != null) actionsCol.Width = ativasChecked ? 60 : 0;

                // allow 'Tipo' column to stretch to fill available space
                try
                {
                    var tipoCol = gv.Columns.FirstOrDefault(c => c.Header != null && c.Header.ToString() == "Tipo");
                    if (tipoCol != null)
                    {
                        // In a WPF GridViewColumn, NaN means the column sizes itself to its
                        // content.
                        tipoCol.Width = double.NaN; // flexible
                    }
                }
                catch { }
            }
            catch { }
        }

        /// <summary>
        /// Deletes a destination from its row button. It records the visitor's exit for that
        /// destination, then reloads the visitor and refreshes the form.
        /// </summary>
        private void BtExcluirDestino_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var btn = sender as Button;
                if (btn == null) return;
                // item vinculado à linha
                var item = btn.DataContext;
                if (item == null) return;

                // extrai a propriedade via reflection
                int idLocal = 0;
                try
                {
                    // The row item must have an int IdLocal property. If the property is missing
                    // or has another type, the exception is caught and the click does nothing.
                    idLocal = (int)item.GetType().GetProperty("IdLocal").GetValue(item, null);
                }
                catch { return; }

                // Nothing is changed unless the user answers Yes.
                var r = MessageBoxPersonalizada.Show(this, "Confirma excluir este destino?", "Confirmar", "warning", "YesNo");
                if (r != MessageBoxResult.Yes) return;

                // registra a saída do visitante para o destino
                Integrador.Controller.VisitanteController.RegistrarSaidaComDestino(Visitante.id_local, idLocal, GlobalVariables.PessoaLogada.pessoa);

                // recarregar dados
                using (var db = new MiveMex.DB.IntegradorDbContext())
                {
                    // The visitor is read again because the exit changes its stored last-visit
                    // data, which CarregarVisitante reads. If no row is found, Visitante becomes
                    // null and CarregarVisitante returns at once.
                    Visitante = db.Visitante.FirstOrDefault(x => x.id_local == Visitante.id_local);
                }
                // The reload order is: form fields, then credentials, then control states, then
                // the destination list.
                CarregarVisitante();
                credencialControl.CarregarCredenciais();
                GerenciarInteracoesNaInterfaceDoUsuario(null);
                LoadDestinos();
            }
            catch (Exception ex)
            {
                // Failures are only logged, so the user sees no error message.
                MiveMex.Support.LogManager.AddLogExcecao(null, "Erro ao excluir destino", ex, DateTime.Now);
            }
        }
    }
}
