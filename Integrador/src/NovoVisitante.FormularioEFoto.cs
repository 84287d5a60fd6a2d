/*
 * Collects and compares the visitor form's values for an audit log entry when the visitor is
 * saved, loads the document-type options, and reshapes the document field when its type changes.
 * It also loads the visitor's recent events in the background and takes a photo either from the
 * camera dialog or from an uploaded file. CapturarEstadoFormulario turns the form into ordered
 * (section, field, value) tuples. RegistrarLogSalvarVisitante compares that snapshot with
 * estadoOriginalFormulario, when it is set, and with caminhoNovaFoto, which both photo paths fill
 * in. listEventos caches the events so that later calls to CarregarLvEventos skip the query.
 */
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
using MiveMex.Enumeration;
using MiveMex.Model;
using MiveMex.Support;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.Win32;
using Newtonsoft.Json;
using Integrador.Controller;
using Integrador.Model;
using Integrador.View;
using Integrador.View.Control;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using Colors = System.Windows.Media.Colors;
using DateTime = System.DateTime;
using Rectangle = System.Windows.Shapes.Rectangle;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;

namespace Integrador
{
    public partial class NovoVisitante : Window
    {
        #region METODOS
        /// <summary>
        /// Returns the form as tuples grouped by section in a fixed order (Visitante, Destino,
        /// Veículo, Credencial), with one entry per field. If the credential device query throws,
        /// the error is logged and the "Dispositivos" entry is simply missing from the list.
        /// </summary>
        private List<Tuple<string, string, string>> CapturarEstadoFormulario()
        {
            var estado = new List<Tuple<string, string, string>>();

            // Null becomes "" and every value is trimmed, so a field that differs only by
            // surrounding spaces does not show up as a change in the log.
            Action<string, string, string> adicionar = (secao, campo, valor) =>
                estado.Add(Tuple.Create(secao, campo, (valor ?? "").Trim()));

            // An unparseable date, such as a half-filled mask, is stored as "" rather than as its
            // raw text, and a valid one is normalized to dd/MM/yyyy.
            var dataNascimentoValida = DateTime.TryParse(mtbDataNascimento.Text, out var dataNascimento);

            adicionar("Visitante", "Tipo", cbTipoVisitante.Text);
            adicionar("Visitante", "Nome", tbNome.Text);
            adicionar("Visitante", "Tipo documento", cbTipoDocumento.Text);
            adicionar("Visitante", "Documento", tbDocumento.Text);
            adicionar("Visitante", "UF documento", cbEstado.Text);
            adicionar("Visitante", "País", cbPais.Text);
            adicionar("Visitante", "Data nascimento", dataNascimentoValida ? dataNascimento.ToString("dd/MM/yyyy") : "");
            adicionar("Visitante", "Empresa", tbEmpresa.Text);
            adicionar("Visitante", "Telefone", tbTelefone.Text);
            adicionar("Visitante", "Email", tbEmail.Text);
            adicionar("Visitante", "Endereço", tbEndereco.Text);
            adicionar("Visitante", "Número", tbNumero.Text);
            adicionar("Visitante", "Complemento", tbComplementoEndereco.Text);
            adicionar("Visitante", "Bairro", tbBairro.Text);
            adicionar("Visitante", "CEP", tbCep.Text);
            adicionar("Visitante", "Cidade", tbCidade.Text);
            adicionar("Visitante", "UF endereço", cbEstadoEnd.Text);
            adicionar("Visitante", "Complemento 1", tbComplemento1.Text);
            adicionar("Visitante", "Complemento 2", tbComplemento2.Text);
            adicionar("Visitante", "Anotação portaria", tbAnotacaoPortaria.Text);
            adicionar("Visitante", "Observação morador", tbObservacaoMorador.Text);

            // The chosen destination's name wins; free text typed in the combo is used only when
            // nothing is selected.
            adicionar("Destino", "Destino", destinoSelecionado?.Nome ?? cbDestino.Text);
            adicionar("Destino", "Autorizado por", tbAutorizadoPor.Text);

            // Mask placeholders are removed and dashes are trimmed from the ends. For example,
            // "ABC-____" becomes "ABC", and an untouched "___-____" becomes "".
            adicionar("Veículo", "Placa", tbPlaca.Text?.Replace("_", "").Trim('-'));
            adicionar("Veículo", "Marca/Modelo", tbMarcaModelo.Text);
            adicionar("Veículo", "Cor", tbVeiculoCor.Text);

            var validadeCredencial = credencialControl.GetDtValidade();
            // A missing validity date is logged as "" so it compares equal to an empty original.
            adicionar("Credencial", "Validade", validadeCredencial == null ? "" : validadeCredencial.Value.ToString("dd/MM/yyyy HH:mm"));

            try
            {
                using (var db = new IntegradorDbContext())
                {
                    // Devices are sorted by type id and each one is rendered as its enum name,
                    // followed by the serial in parentheses. serial_exibicao is preferred over
                    // serial, and an empty but non-null serial_exibicao hides the suffix even when
                    // serial has a value.
                    var dispositivos = credencialControl.GetDispositivosDb(db)
                        .OrderBy(x => x.tipo_id)
                        .Select(x => $"{((TipoDispositivo)x.tipo_id).ToString()}{(string.IsNullOrWhiteSpace(x.serial_exibicao ?? x.serial) ? "" : " (" + (x.serial_exibicao ?? x.serial) + ")")}");

                    adicionar("Credencial", "Dispositivos", string.Join(", ", dispositivos));
                }
            }
            catch (Exception ex)
            {
                // The state captured so far is still returned, so a save is not blocked by this
                // failure.
                LogManager.AddLogExcecao(null, "Erro ao capturar credenciais para log do visitante", ex);
            }

            return estado;
        }

        /// <summary>
        /// Builds one log line: a new record lists every non-empty value, and an edit lists "old
        /// -&gt; new" for each field whose value differs ordinally from the original snapshot. Only
        /// fields in the current snapshot are checked, so a field present only in the original is
        /// never reported.
        /// </summary>
        private void RegistrarLogSalvarVisitante(List<Tuple<string, string, string>> estadoAtual, bool novoCadastro)
        {
            var estadoOriginal = estadoOriginalFormulario ?? new List<Tuple<string, string, string>>();
            var alteracoes = new List<string>();

            // GroupBy keeps the order in which each section first appears, so sections are logged
            // in the same order CapturarEstadoFormulario added them.
            foreach (var secao in estadoAtual.GroupBy(x => x.Item1))
            {
                var camposAlterados = new List<string>();

                foreach (var campo in secao)
                {
                    // A field missing from the original snapshot counts as "". With no original
                    // snapshot at all, every non-empty field of an edit is reported as changed
                    // from ''.
                    var valorAnterior = estadoOriginal
                        .FirstOrDefault(x => x.Item1 == campo.Item1 && x.Item2 == campo.Item2)?.Item3 ?? "";

                    if (novoCadastro)
                    {
                        if (campo.Item3 != "")
                            camposAlterados.Add(campo.Item2 + ": '" + campo.Item3 + "'");
                    }
                    else if (!string.Equals(valorAnterior, campo.Item3, StringComparison.Ordinal))
                    {
                        camposAlterados.Add(campo.Item2 + ": '" + valorAnterior + "' -> '" + campo.Item3 + "'");
                    }
                }

                // The photo is noted once per new path: fotoRegistradaNoLog remembers the last
                // path logged, so saving again without a new photo does not repeat "Foto:
                // alterada".
                if (secao.Key == "Visitante" && !string.IsNullOrWhiteSpace(caminhoNovaFoto) && caminhoNovaFoto != fotoRegistradaNoLog)
                {
                    camposAlterados.Add("Foto: alterada");
                    fotoRegistradaNoLog = caminhoNovaFoto;
                }

                if (camposAlterados.Any())
                    alteracoes.Add("[" + secao.Key + "] " + string.Join("; ", camposAlterados));
            }

            // The message uses the current name and document text from the form, not the values in
            // the original snapshot.
            var responsavel = GlobalVariables.PessoaLogada?.nome ?? "Usuário não identificado";
            var acao = novoCadastro ? "cadastrou" : "alterou";
            // Sections are joined with " | " and fields with "; ". For example, an edit of only
            // the name gives "[Visitante] Nome: 'Ana' -> 'Ana Maria'".
            var detalhes = alteracoes.Any() ? string.Join(" | ", alteracoes) : "nenhum dado do formulário foi alterado";

            LogManager.Add(
                ModuloTipo.TelaLogin,
                Utility.Util.GetIPMachine(),
                LogTipo.L,
                $"Registro de salvar visitante - {responsavel} {acao} o visitante {tbNome.Text} (id_local {Visitante?.id_local}) com documento {tbDocumento.Text}. {(novoCadastro ? "Dados" : "Alterações")}: {detalhes}");
        }

        /// <summary>
        /// Clears only the destination-related fields and leaves the visitor's identity fields
        /// untouched. Resetting destinoSelecionado makes the next snapshot fall back to the combo
        /// text.
        /// </summary>
        public void LimpasCampos()
        {
            cbDestino.Text = "";
            cbDestino.IsDropDownOpen = false;
            tbAutorizadoPor.Text = "";
            tbObservacaoMorador.Text = "";
            destinoSelecionado = null;
            btContatos.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Refreshes the window after a visitor is loaded or searched: it updates the buttons and
        /// hides the enlarged-photo overlay when neither the visitor nor the authorization has a
        /// photo. It then either shows the contacts button or searches for a destination, moves
        /// focus to the next step, and pre-fills the form from nomePesquisa.
        /// </summary>
        void GerenciarInteracoesNaInterfaceDoUsuario(string nomePesquisa = null)
        {
            TrataBotoes();

            if (Visitante?.foto == null)
            {
                if (Autorizacao?.foto == null)
                {
                    fundoAumenta.Visibility = Visibility.Collapsed;
                }         
            }

            if (cbDestino.Text != "")
            {
                btContatos.Visibility = Visibility.Visible;
            } else
            {
                VisitanteHelper.BuscarDestinoDaOcorrencia(ref this.cbDestino, this.IsLoaded, ref listaBuscaDestino, Utility.Util.GetCondominioSelecionado(this.cbCondominio), false);
            }

            // Focus moves only once the four required identity controls are filled. It goes to the
            // condominium or destination picker when no destination is set, and otherwise to the
            // end-access button.
            if (cbTipoDocumento.SelectedItem != null && !string.IsNullOrEmpty(tbDocumento.Text) && cbTipoVisitante.SelectedItem != null && !string.IsNullOrEmpty(tbNome.Text))
            {
                if (string.IsNullOrEmpty(cbDestino.Text))
                {
                    // The focus call is sent from a pool thread back to the UI thread, so it runs
                    // only after the current UI work has finished, rather than being overridden by
                    // later steps of this method.
                    Task.Factory.StartNew(() =>
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            if (GlobalVariables.LISTA_CONDOMINIO_ID?.Any() == true)
                            {
                                this.cbCondominio.Focus();
                            } else
                            {
                                this.cbDestino.Focus();
                            }
                        });
                    });
                }
                else
                {
                    Task.Factory.StartNew(() =>
                    {
                        Application.Current.Dispatcher.Invoke(() =>
                        {
                            this.btEncerrarAcesso.Focus(); // Move focus to the button
                        });
                    });
                }
            }

            // The search term is sorted into one of three cases. Text with no digits, e.g.
            // "Maria", fills the name. A valid CPF fills the document as type cpf. Any other text
            // with digits, e.g. "12345", fills only the document field.
            if (!string.IsNullOrEmpty(nomePesquisa))
            {
                if (!Regex.IsMatch(nomePesquisa, @"\d"))
                {
                    this.tbNome.Text = nomePesquisa;
                }
                else if (Utility.Util.ValidarCPF(nomePesquisa))
                {
                    // With a restriction list that lacks cpf, a valid CPF is not placed in any
                    // field, but CompletarDadosDocumento still runs.
                    if (!string.IsNullOrWhiteSpace(listaDocumentosPermitidos))
                    {
                        var listDocAcesso = listaDocumentosPermitidos.Split(',');

                        foreach (var item in listDocAcesso)
                        {
                            // Entries are lowercased but not trimmed, so a list such as "rg, cpf"
                            // with a space does not match cpf.
                            if (item.ToLower() == "cpf")
                            {
                                this.cbTipoDocumento.SelectedValue = "cpf";
                                this.tbDocumento.Text = nomePesquisa;
                                this.tbNome.Focus();
                            }
                        }
                    }
                    else
                    {
                        this.cbTipoDocumento.SelectedValue = "cpf";
                        this.tbDocumento.Text = nomePesquisa;
                        this.tbNome.Focus();
                    }

                    // Runs after the type and number are set so that the lookup uses the CPF just
                    // filled in.
                    CompletarDadosDocumento();
                }
                else
                {
                    this.tbDocumento.Text = nomePesquisa;
                    this.tbNome.Focus();
                }

                
            }
        }

        /// <summary>
        /// Fills the document-type combo from the comma-separated visitante_tipo_documento of the
        /// first Condominio row, since the query has no filter. For example, "cpf,pr" yields CPF
        /// and Placa, and unknown codes are skipped. Items are appended to listaTipoDocumento, so a
        /// second call adds duplicates.
        /// </summary>
        void CarregarCbTipoDocumento()
        {
            using (var db = new IntegradorDbContext())
            {
                var listaTipo = db.Condominio.Where(x => true).Select(y => y.visitante_tipo_documento)
                    .FirstOrDefault();

                if (!String.IsNullOrEmpty(listaTipo))
                {
                    var listaTipoSplit = listaTipo.Split(',');

                    foreach (var tipo in listaTipoSplit)
                    {
                        if (tipo.ToLower() == "rg")
                        {
                            listaTipoDocumento.Add(new Tuple<string, string>("RG", "rg"));
                        } 
                        else if (tipo.ToLower() == "cpf")
                        {
                            listaTipoDocumento.Add(new Tuple<string, string>("CPF", "cpf"));
                        }
                        else if (tipo.ToLower() == "p")
                        {
                            listaTipoDocumento.Add(new Tuple<string, string>("Passaporte", "p"));
                        }
                        else if (tipo.ToLower() == "pr")
                        {
                            listaTipoDocumento.Add(new Tuple<string, string>("Placa", "pr"));
                        }
                    }
                }
                else
                {
                    // With no configuration, RG, CPF and Passaporte are offered; Placa appears
                    // only when configured.
                    listaTipoDocumento.Add(new Tuple<string, string>("RG", "rg"));
                    listaTipoDocumento.Add(new Tuple<string, string>("CPF", "cpf"));
                    listaTipoDocumento.Add(new Tuple<string, string>("Passaporte", "p"));
                }


                // Item1 is the label shown and Item2 is the code. That code is what SelectedValue
                // returns and what CbTipoDocumento_SelectionChanged compares.
                cbTipoDocumento.DisplayMemberPath = "Item1";
                cbTipoDocumento.SelectedValuePath = "Item2";
                cbTipoDocumento.ItemsSource = listaTipoDocumento;

                // With one option it is selected automatically, which raises SelectionChanged and
                // applies that type's mask and pickers.
                if (cbTipoDocumento.Items.Count == 1)
                {
                    cbTipoDocumento.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Shows the visitor's events, limited to the first 10 for the current modules and filtered
        /// by visitor or authorization id. With neither id there is nothing to query, so the empty
        /// state is shown at once.
        /// </summary>
        void CarregarLvEventos(int? visitanteIdLocal, int? autorizacaoIdLocal)
        {
            if (!visitanteIdLocal.HasValue && !autorizacaoIdLocal.HasValue)
            {
                emptyState.Visibility = Visibility.Visible;
                return;
            }

            gifAguarde.Visibility = Visibility.Visible;

            Task.Factory.StartNew(() =>
            {
                // A null result tells the continuation to reuse the cached listEventos instead of
                // querying the database again.
                if (listEventos != null)
                    return null;

                using (var db = new IntegradorDbContext())
                {
                    var eventoRepo = new EventoRepository(db);

                    return eventoRepo.GetEventos(
                        0,
                        10,
                        null,
                        null,
                        null,
                        null,
                        null,
                        null,
                        null,
                        null,
                        null,
                        null,
                        GlobalVariables.Modulos,
                        true,
                        null,
                        null,
                        null,
                        visitanteIdLocal: visitanteIdLocal,
                        autorizacaoIdLocal: autorizacaoIdLocal);
                }
            }).ContinueWith(result =>
            {
                // The continuation runs on the captured UI context, so it can touch controls
                // directly.
                this.gifAguarde.Visibility = Visibility.Hidden;

                // A non-empty cache is simply rebound to the list.
                if (result.Result == null && listEventos != null && listEventos.Any())
                {
                    lvEventoVisitante.ItemsSource = listEventos;
                    return;
                }

                // && binds tighter than ||, so the empty state shows either for an empty cache or
                // for a query that returned zero records.
                if (result.Result == null && listEventos != null && !listEventos.Any()
                    || result.Result != null && result.Result.totalRegistros == 0)
                {
                    emptyState.Visibility = Visibility.Visible;
                    return;
                }

                // The Select is not materialized, so listEventos holds a lazy projection over the
                // loaded list that is rerun on each enumeration.
                listEventos = result.Result.listaEventos.Select(x => new EventoForm
                {
                    Destino = x.UnidadeNome,
                    AutPor = x.AutorizadoPor,
                    Data = x.Data,
                    Modulo = x.ModuloNome,
                    Saida = x.SaidaNome
                });

                lvEventoVisitante.ItemsSource = listEventos;
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        /// <summary>
        /// Re-encodes the chosen image as JPEG into FOTO_PATH under a new GUID name, then passes
        /// the file through the same path as a camera capture. Any failure is logged, and the user
        /// sees a warning.
        /// </summary>
        private void BtUpload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog openFileDialog = new OpenFileDialog();

                openFileDialog.Filter = "Image Files|*.jpg;*.jpeg;*.png;";

                if (openFileDialog.ShowDialog() == true)
                {
                    // The folder is created if it does not exist; the call does nothing when it
                    // already exists.
                    Directory.CreateDirectory(GlobalVariables.FOTO_PATH);

                    string nomeArquivo = GlobalVariables.FOTO_PATH + "\\" + Guid.NewGuid() + ".jpeg";

                    // The source is opened as a stream and both objects are disposed, so the
                    // user's original file is released once the copy is written.
                    using (FileStream fs = File.OpenRead(openFileDialog.FileName))
                    {
                        using (Bitmap bitImage = new Bitmap(fs))
                        {
                            bitImage.Save(nomeArquivo, System.Drawing.Imaging.ImageFormat.Jpeg);
                        }
                    }

                    NovaFoto_FotoCapturada(nomeArquivo);
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(ModuloTipo.TelaLogin, "", LogTipo.S, "Erro ao selecionar foto: " + ex.Message + " ----- " + ex.StackTrace);
                MessageBoxPersonalizada.Show
                    (this, "Não foi possível carregar a imagem selecionada.", "Atenção", IconesMessageBox.Warning, "OK", null);
            }
        }

        /// <summary>
        /// Opens the capture dialog with the current condominium's facial_visitante setting, which
        /// is false when there is no matching row. Live previews replace imFoto while the dialog is
        /// open, so the previous image is put back when the dialog is not confirmed.
        /// </summary>
        private void NovaFoto_Click(object sender, RoutedEventArgs e)
        {
            using (var db = new IntegradorDbContext())
            {
                // Saved before the dialog opens because NovaFoto_Preview overwrites imFoto during
                // capture.
                ImageSource imgAnterior = imFoto.ImageSource;

                bool facialVisitante = db.Condominio.FirstOrDefault(x => x.condominio == GlobalVariables.ID_CONDOMINIO)?.facial_visitante ?? false;

                novaFoto = new NovaFoto(facialVisitante);
                novaFoto.FotoCapturada += NovaFoto_FotoCapturada;
                novaFoto.RtspComponente.NovaFotoPreview += NovaFoto_Preview;
                novaFoto.Owner = this;

                if (novaFoto.ShowDialog() != true)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        try
                        {
                            imFoto.ImageSource = imgAnterior;
                        }
                        catch (Exception ex)
                        {
                            LogManager.Add(ModuloTipo.TelaLogin, "", LogTipo.E, "Erro ao resertar foto anterior:" + ex.Message + "----" + ex.StackTrace);
                        }
                    });

                }
            }
        }

        /// <summary>
        /// Stores the new photo path for the save log and shows the image. The path is set before
        /// loading, so it stays set even if loading fails and the warning is shown.
        /// </summary>
        private void NovaFoto_FotoCapturada(string caminhoImagem)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    caminhoNovaFoto = caminhoImagem;
                    this.imFoto.ImageSource = Integrador.Utility.ImageUtils.CarregarBitmapSeguro(caminhoImagem);
                }
                catch (Exception)
                {
                    MessageBoxPersonalizada.Show
                        (this, "Não foi possível obter a foto, tente novamente.", "Atenção", IconesMessageBox.Warning, "OK", null);
                }
            });
        }

        /// <summary>
        /// Only bitmap sources are shown. BeginInvoke queues the update without waiting, so the
        /// sender of the preview is not blocked by the UI thread.
        /// </summary>
        private void NovaFoto_Preview(System.Windows.Controls.Image imgPreview)
        {
            if (!(imgPreview.Source is System.Windows.Media.Imaging.BitmapSource src))
                return;

            System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.imFoto.ImageSource = src;
            }));
        }

        /// <summary>
        /// Reshapes the document field for the selected type. RG shows the state picker with no
        /// mask and the default UF. Passport shows the country picker. Plate uses the LLL-0000
        /// mask. Any other type, or no selection, uses the CPF mask. Each case keeps the number
        /// already typed where it can, then focuses the field and runs CompletarDadosDocumento.
        /// </summary>
        private void CbTipoDocumento_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var valorAntigo = this.tbDocumento.Text;

            if (e.AddedItems.Count > 0 && Integrador.Utility.Combo.GetNewSelectedValue<string, string>(e.AddedItems) == "rg")
            {
                this.cbEstado.IsEnabled = true;

                this.cbPais.SelectedIndex = -1;
                this.cbPais.IsEnabled = false;
                this.cbPais.Visibility = Visibility.Hidden;

                this.cbEstado.Visibility = Visibility.Visible;
                this.tbDocumento.Width = 270;
                this.tbDocumento.Mask = "";

                if(!string.IsNullOrWhiteSpace(valorAntigo))
                {
                    // The mask is cleared first, then dots, dashes and underscores are stripped,
                    // e.g. "123.456.789-01" becomes "12345678901".
                    this.tbDocumento.Text = System.Text.RegularExpressions.Regex.Replace(valorAntigo, @"[.\-_]", "");
                }

                if(!string.IsNullOrWhiteSpace(GlobalVariables.UF_PADRAO))
                {
                    this.cbEstado.SelectedValue = GlobalVariables.UF_PADRAO;
                }
            }
            else if (e.AddedItems.Count > 0 && Integrador.Utility.Combo.GetNewSelectedValue<string, string>(e.AddedItems) == "p")
            {
                this.cbEstado.SelectedIndex = -1;
                this.cbEstado.IsEnabled = false;
                this.cbEstado.Visibility = Visibility.Hidden;

                this.cbPais.IsEnabled = true;
                this.cbPais.Visibility = Visibility.Visible;

                this.tbDocumento.Width = 210;
                this.tbDocumento.Mask = "";

                if (!string.IsNullOrWhiteSpace(valorAntigo))
                {
                    this.tbDocumento.Text = System.Text.RegularExpressions.Regex.Replace(valorAntigo, @"[.\-_]", "");
                }
            } else if (e.AddedItems.Count > 0 && Integrador.Utility.Combo.GetNewSelectedValue<string, string>(e.AddedItems) == "pr")
            {
                this.cbEstado.Visibility = Visibility.Hidden;
                this.cbPais.Visibility = Visibility.Hidden;

                this.tbDocumento.Width = 350;
                this.tbDocumento.Mask = "LLL-0000";
                this.cbPais.SelectedIndex = -1;
                this.cbPais.IsEnabled = false;
                this.cbEstado.SelectedIndex = -1;
                this.cbEstado.IsEnabled = false;
            }
            else
            {
                this.cbEstado.Visibility = Visibility.Hidden;
                this.cbPais.Visibility = Visibility.Hidden;

                this.tbDocumento.Width = 350;
                this.tbDocumento.Mask = "000,000,000-00";

                // Text is reformatted only when it is all digits after stripping. For example,
                // "12345" becomes "000.000.123-45" through zero-padding, and anything non-numeric
                // is left as it was.
                if (!string.IsNullOrWhiteSpace(valorAntigo) && ulong.TryParse(valorAntigo.Replace(".", "").Replace("-", "").Replace("_", ""), out var numeroDocumento))
                {
                    this.tbDocumento.Text = numeroDocumento.ToString(@"000\.000\.000\-00");
                }

                this.cbPais.SelectedIndex = -1;
                this.cbPais.IsEnabled = false;
                this.cbEstado.SelectedIndex = -1;
                this.cbEstado.IsEnabled = false;
            }

            if(cbTipoDocumento.SelectedValue != null)
            {
                // The chosen type is also kept globally in lowercase for use outside this window.
                GlobalVariables.DocumentoTipo = cbTipoDocumento.SelectedValue.ToString().ToLower();
            }

            this.tbDocumento.Focus();

            CompletarDadosDocumento();
        }

        /// <summary>
        /// Does nothing until a visitor is loaded, and passes the logged-in person's id, or null
        /// when no one is logged in. Any error from the controller shows a generic message.
        /// </summary>
        void RegistrarSaida()
        {
            try
            {
                if (Visitante != null)
                    Integrador.Controller.VisitanteController.RegistrarSaida(Visitante.id_local, GlobalVariables.PessoaLogada?.pessoa);
            }
            catch(Exception)
            {
                MessageBoxPersonalizada.Show
                    (this, "Erro ao registrar saída, verifique se todos os campos estão preenchidos corretamente.", "Erro", IconesMessageBox.Error, "OK", null);
            }
        }

        /// <summary>
        /// Rebuilds the list of required controls on each call: the four identity controls, plus
        /// annotation, resident note and authorized-by when camposObrigatorios contains a matching
        /// entry. The match uses Contains, so any entry that includes the keyword counts.
        /// </summary>
        void MontarControlsValidation()
        {
            controlsValidation = new Control[]
            {
                cbTipoDocumento,
                tbDocumento,
                cbTipoVisitante,
                tbNome
            };

            var _controlsValidation = controlsValidation.ToList();

            if (camposObrigatorios.Any(x => x.Contains("anotacao")))
            {
                _controlsValidation.Add(tbAnotacaoPortaria);
            }

            if (camposObrigatorios.Any(x => x.Contains("observacao")))
            {
                _controlsValidation.Add(tbObservacaoMorador);
            }

            if (camposObrigatorios.Any(x => x.Contains("autorizado_por")))
            {
                _controlsValidation.Add(tbAutorizadoPor);
            }

            this.controlsValidation = _controlsValidation.ToArray();

        }
        #endregion
    }

}
