/*
 * Provides a form for registering or editing one resident (a Morador plus its Pessoa), with
 * cascading selection of condominium, block, unit and resident type. When the window opens, the
 * resident is looked up by local id and the controls are filled from a short-lived
 * IntegradorDbContext. On save the input is validated, the Pessoa and Morador are written, the
 * resident's devices are moved to the chosen unit, any new photo is stored in the gallery, and
 * MoradorCadastrado is raised. Photos arrive either from a file picker or from a capture dialog,
 * and both routes end in NovaFoto_FotoCapturada, which records the path for the next save. The
 * field morador is the shared state: null means new-record mode, and the failure paths in save put
 * it back to null so the next attempt is again treated as new.
 */
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
using MiveMex.Enumeration;
using Integrador.Utility;
using MiveMex.Support;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using Microsoft.Win32;
using Integrador.View.Control;
using Integrador.Controller;
using Xceed.Wpf.Toolkit;
using Combo = Integrador.Utility.Combo;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;

namespace Integrador
{
    public partial class NovoMorador : Window
    {
        /// <summary>
        /// Holds the result of the insert permission check for devices, computed in the constructor
        /// and again in CarregarDadosEdicao.
        /// </summary>
        private bool permiteIncluirDisp = false;
        private bool permiteExcluirDisp = false;
        /// <summary>
        /// The record being edited; null puts every handler in new-record mode. After a save it
        /// holds the entity saved by that method's context.
        /// </summary>
        private Morador morador;
        private NovaFoto novaFoto;
        private FotoGrande fotoGrande;
        private SortableBindingList<DispositivoRow> listaDispositivos;
        private SortableBindingList<DispositivoRow> listaDispositivosExcluidos;
        /// <summary>
        /// Path of a photo picked or captured in this window; null or blank means the stored photo
        /// is kept. It is set by NovaFoto_FotoCapturada and read only by BtSalvar_Click.
        /// </summary>
        private string caminhoNovaFoto = null;
        /// <summary>
        /// The most recently opened device dialog; the public biometric methods forward their calls
        /// to it, so it must be set before capture events arrive.
        /// </summary>
        public NovoDispositivo novoDispositivo;
        /// <summary>
        /// Raised with the saved resident after a save, and with null after a delete.
        /// </summary>
        public event MoradorCadastrado MoradorCadastrado;
        /// <summary>
        /// A null id (the default) opens the form empty for a new resident; an id with no matching
        /// row also leaves morador null and behaves the same way.
        /// </summary>
        public NovoMorador(int? moradorIdLocal = null)
        {
            InitializeComponent();

            CloseButton.Click += (s, e) =>
            {
                Close();
            };

            // Delete and save start out gated by the resident permission module;
            // CbUnidade_SelectionChanged checks these two buttons again once the unit type is
            // known.
            Util.VerificarPermissao(GlobalVariables.PessoaLogada.nivel, "VDS.COND.MORADOR", ref btExcluir, "DEL");
            Util.VerificarPermissao(GlobalVariables.PessoaLogada.nivel, "VDS.COND.MORADOR", ref btSalvar, "UPD");

            Combo.CarregarGenero(ref cbGenero, true);

            using (var db = new IntegradorDbContext())
            {

                if (moradorIdLocal != null)
                    morador = db.Morador.FirstOrDefault(x => x.id_local == moradorIdLocal);

                Combo.CarregarComboCondominio(ref cbCondominio, true);

                // With a list of condominiums the user chooses one, and
                // cbCondominio_SelectionChanged loads its blocks; otherwise blocks are loaded here
                // for the single configured condominium, preselecting the edited resident's block.
                if (GlobalVariables.LISTA_CONDOMINIO_ID?.Any() == true)
                {
                    spCondominio.Visibility = Visibility.Visible;
                    if (GlobalVariables.CONDOMINIO_SELECIONADO != null)
                        cbCondominio.SelectedValue = GlobalVariables.CONDOMINIO_SELECIONADO;
                }
                else
                {
                    Combo.CarregarBlocos(ref cbBloco, GlobalVariables.ID_CONDOMINIO, morador?.unidade?.bloco_id);
                }

                if (morador != null)
                    lvCredencial.carregaMorador(morador);

                // CarregarDados sets the labels, CarregarDadosEdicao fills the fields, and the
                // credential list loads after carregaMorador above has given it the resident.
                CarregarDados();
                CarregarDadosEdicao();
                lvCredencial.CarregarDispositivos();

                if (morador != null)
                {
                    var pessoa = db.Pessoa.FirstOrDefault(x => x.id_local == morador.pessoa_id_local);
                    // The enlarge-photo control is hidden when the person has no photo, and also
                    // for a new record, since AumentaFoto_Click needs morador.
                    if (pessoa.foto == null)
                        fundoAumenta.Visibility = Visibility.Collapsed;
                }
                else fundoAumenta.Visibility = Visibility.Collapsed;
            }

            //ADICIONAR NOVO DISPOSITIVO
            permiteIncluirDisp = Util.VerificarPermissao(GlobalVariables.PessoaLogada.nivel, "VDS.CAPESSOA", ref NovoDispositivo, "INS");

        }

        /// <summary>
        /// The asterisk on the block and unit labels marks them as required; BtSalvar_Click
        /// enforces this through Validation.Validate.
        /// </summary>
        private void CarregarDados()
        {
            tbBloco.Text = GlobalVariables.BlocoNome + " *";
            TbUnidade.Text = GlobalVariables.UnidadeNome + " *";

            if (morador != null)
                titulo.Text = GlobalVariables.MoradorNome;
            else
            {

                titulo.Text = "Novo " + GlobalVariables.MoradorNome;
            }
        }

        /// <summary>
        /// Shows the add-device button only for an existing active resident. A new record returns
        /// early after hiding it, while an inactive resident is still loaded into the fields.
        /// </summary>
        private void CarregarDadosEdicao()
        {
            if (morador != null && morador.ativo == true)
            {
                NovoDispositivo.Visibility = Visibility.Visible;
            }
            else
            {
                NovoDispositivo.Visibility = Visibility.Collapsed;

                if (morador == null)
                    return;
            }

            // Computed again here because this method also runs after every save, when a new
            // record has just become an existing one.
            permiteIncluirDisp = Util.VerificarPermissao(GlobalVariables.PessoaLogada?.nivel, "VDS.CAPESSOA", ref NovoDispositivo, "INS");

            using (var db = new IntegradorDbContext())
            {
                var pessoa = db.Pessoa.FirstOrDefault(x => x.id_local == morador.pessoa_id_local);

                // Values are set from condominium down to type because
                // cbCondominio_SelectionChanged reloads blocks, CbBloco_SelectionChanged reloads
                // units and CbUnidade_SelectionChanged reloads types. A child value set before its
                // parent would be lost when the child's items are reloaded.
                cbCondominio.SelectedValue = pessoa.condominio_id;

                // Morador stores only the unit id, so the block is looked up through the unit.
                cbBloco.SelectedValue = db.Unidade.Where(x => x.unidade == morador.unidade_id).Select(x => x.bloco_id).FirstOrDefault();
                cbUnidade.SelectedValue = morador.unidade_id;
                cbTipo.SelectedValue = morador.morador_tipo_id;
                tbNome.Text = pessoa.nome;
                cbGenero.SelectedValue = pessoa.sexo;
                mtbCPF.Text = pessoa.cpf;
                tbRg.Text = pessoa.rg;
                tbEmissor.Text = pessoa.emissor;
                // Spaces, dashes and parentheses are stripped so that only the characters of the
                // number reach the masked box; for example "(11) 9999-0000" becomes "1199990000".
                mtbTelefone1.Text = pessoa.telefone1?.Replace(" ", "").Replace("-", "").Replace("(", "").Replace(")", "");
                mtbTelefone2.Text = pessoa.telefone2?.Replace(" ", "").Replace("-", "").Replace("(", "").Replace(")", "");
                tbEmail.Text = pessoa.email;

                tbObservacoes.Text = pessoa.observacao;
                // Formatted with the current culture's short date, which BtSalvar_Click later
                // reads back with DateTime.TryParse.
                if (pessoa.dt_nascimento != null)
                    mtbDataNascimento.Text = pessoa.dt_nascimento.Value.ToShortDateString();

                // A non-blank foto only says a photo exists; the image itself is looked up in the
                // gallery by the resident's id_local, falling back to the default resident picture
                // when no path is returned.
                if (!string.IsNullOrWhiteSpace(pessoa.foto))
                {
                    int idMorador = db.Morador.Where(x => x.pessoa_id_local == pessoa.id_local).Select(x => x.id_local).FirstOrDefault();
                    var caminhoImagem = GaleriaRepository.GetImagePath(idMorador, null, null, false);

                    if (caminhoImagem != null)
                        imFoto.ImageSource = new BitmapImage(new Uri(caminhoImagem));
                    else
                        imFoto.ImageSource = new BitmapImage(new Uri(GlobalVariables.FOTO_PADRAO_MORADOR));
                }
                else
                {
                    imFoto.ImageSource = new BitmapImage(new Uri(GlobalVariables.FOTO_PADRAO_MORADOR));
                }
            }
        }

        /// <summary>
        /// Fills the type combo with the active MoradorTipo rows for a unit type: type 1 uses group
        /// "MOR" and type 4 uses group "FUN". Rows are sorted by name, and a blank item with id 0
        /// is added first when blankValue is true.
        /// </summary>
        private void CarregarTipos(int unidadeTipo, bool blankValue = true)
        {
            using (var db = new IntegradorDbContext())
            {
                string grupo = "";
                if (unidadeTipo == 1)
                    grupo = "MOR";
                else if (unidadeTipo == 4)
                    grupo = "FUN";
                var combo = db.MoradorTipo.Where(x => x.grupo == grupo && x.ativo).Select(x => new ComboValues
                {
                    id = x.morador_tipo,
                    nome = x.nome
                }).OrderBy(x => x.nome).ToList();
                if (blankValue)
                    combo.Insert(0, new ComboValues()
                    {
                        id = 0,
                        nome = ""
                    });

                cbTipo.DisplayMemberPath = "nome";
                cbTipo.SelectedValuePath = "id";
                cbTipo.ItemsSource = combo;
                // Clears the selection, so after every unit change the user must pick a type again
                // before cbTipo passes validation in BtSalvar_Click.
                cbTipo.SelectedIndex = -1;
            }
        }


        /// <summary>
        /// Devices can only be attached to a saved resident, because the dialog is given
        /// morador.id_local.
        /// </summary>
        private void NovoDispositivo_Click(object sender, RoutedEventArgs e)
        {
            if (morador == null)
                return;

            novoDispositivo = new NovoDispositivo(null, morador.id_local);
            novoDispositivo.DispositivoCadastrado += DispositivoCadastrado_DispositivoCadastrado;
            // Registered on the main window as well, so code holding the main window can reach the
            // open device dialog.
            GlobalVariables.MainWindow.novoDispositivo = novoDispositivo;
            novoDispositivo.Owner = this;
            novoDispositivo.ShowDialog();
        }

        /// <summary>
        /// Copies the chosen image into FOTO_PATH under a new GUID name and re-encodes it as JPEG,
        /// so a PNG source is also saved as .jpeg. Any failure is logged and shown as a warning,
        /// and the current photo stays.
        /// </summary>
        private void BtUpload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var dialog = new OpenFileDialog();
                dialog.Filter = "Image Files|*.jpg;*.jpeg;*.png;";
                bool? result = dialog.ShowDialog();

                if (result != true)
                    return;

                Directory.CreateDirectory(GlobalVariables.FOTO_PATH);
                var imagePath = GlobalVariables.FOTO_PATH + "\\" + Guid.NewGuid().ToString() + ".jpeg";

                // The source is read through a stream that is disposed together with the Bitmap,
                // so the chosen file is released once the copy is written.
                using (FileStream fs = File.OpenRead(dialog.FileName))
                using (var img = new System.Drawing.Bitmap(fs))
                {
                    img.Save(imagePath, System.Drawing.Imaging.ImageFormat.Jpeg);
                }

                NovaFoto_FotoCapturada(imagePath);
            }
            catch (Exception ex)
            {
                LogManager.Add(ModuloTipo.All, "", LogTipo.IntegradorGeral, "Erro ao selecionar foto: " + ex.Message + " ----- " + ex.StackTrace, null);
                MessageBoxPersonalizada.Show(this, "Não foi possível carregar a imagem selecionada.", "Atenção", "warning", "OK", null);
            }
        }

        private void NovaFoto_Click(object sender, RoutedEventArgs e)
        {

            using (var db = new IntegradorDbContext())
            {
                // Whether facial capture is used comes from the current condominium's
                // facial_morador flag, and null counts as false.
                bool facialBool = db.Condominio.FirstOrDefault(x => x.condominio == GlobalVariables.ID_CONDOMINIO).facial_morador.GetValueOrDefault();

                // Preview frames overwrite imFoto while the capture dialog is open, so the old
                // image is kept and restored when the dialog does not return true.
                ImageSource imgAnterior = imFoto.ImageSource;
                novaFoto = new NovaFoto(facialBool);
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
                            LogManager.Add(ModuloTipo.All, "", LogTipo.TodoSistema, "Erro ao resertar foto anterior:" + ex.Message + "----" + ex.StackTrace, null);

                        }
                    });
                }
            }
        }

        /// <summary>
        /// Runs through the dispatcher so that the same path works for the capture dialog's event
        /// and for BtUpload_Click. The image shows at once, but it is persisted only on the next
        /// save.
        /// </summary>
        private void NovaFoto_FotoCapturada(string caminhoImagem)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                caminhoNovaFoto = caminhoImagem;
                imFoto.ImageSource = new BitmapImage(new Uri(caminhoImagem));
            });
        }

        /// <summary>
        /// Shows each preview frame from the capture component; sources that are not a BitmapSource
        /// are ignored. BeginInvoke queues the update without waiting for it to finish.
        /// </summary>
        private void NovaFoto_Preview(System.Windows.Controls.Image imgPreview)
        {
            var imageSource = imgPreview.Source as BitmapSource;

            if (imageSource == null)
                return;

            Application.Current.Dispatcher.BeginInvoke((Action)(() => imFoto.ImageSource = imageSource));
        }

        /// <summary>
        /// Selecting index 0 clears and disables the type and unit combos, while any other index
        /// enables units. The units are reloaded on every change, preselecting the edited
        /// resident's unit when one exists.
        /// </summary>
        private void CbBloco_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbBloco.SelectedIndex != -1)
            {
                if (cbBloco.SelectedIndex == 0)
                {
                    cbTipo.SelectedIndex = -1;
                    cbTipo.IsEnabled = false;
                    cbTipo.Style = (Style)FindResource("cbStyleDesabilitado");
                    cbUnidade.IsEnabled = false;
                    cbUnidade.Style = (Style)FindResource("cbStyleDesabilitado");
                }
                else
                {
                    cbUnidade.IsEnabled = true;
                    cbUnidade.Style = (Style)FindResource("cbStyle");
                }
            }
            Combo.CarregarUnidades(Combo.GetNewSelectedValue(e.AddedItems), ref cbUnidade, morador?.unidade_id);
        }

        /// <summary>
        /// Validates required fields, CPF, name, block and unit state, duplicate name and birth
        /// date in that order, and stops at the first failure. It then writes the Pessoa, Morador
        /// and devices, stores the photo and reloads the form.
        /// </summary>
        private void BtSalvar_Click(object sender, RoutedEventArgs e)
        {

            Control[] toValidate = new Control[] { tbNome, cbBloco, cbUnidade, cbTipo };
            if (!Validation.Validate(ref toValidate))
            {
                MessageBoxPersonalizada.Show(this, "Preencha os campos obrigatórios", "Não foi possível salvar", "error", "OK");
                return;
            }

            // The CPF is checked only when the masked text contains digits, so an empty mask is
            // accepted.
            if (!String.IsNullOrWhiteSpace(Util.GetOnlyNumbers(mtbCPF.Text)))
            {
                if (!Util.ValidarCPF(mtbCPF.Text))
                {
                    MessageBoxPersonalizada.Show(this, "Número de CPF não corresponde a um número de CPF valido", "CPF invalido", "error", "OK");
                    return;
                }
            }

            if (!Util.SomenteLetras(tbNome.Text))
            {
                MessageBoxPersonalizada.Show(this, "O nome não está no formato correto, números ou caracteres especiais não são permitidos", "Nome inválido", "error", "OK");
                return;
            }

            using (var db = new IntegradorDbContext())
            {
                bool novaPessoa = false;
                Pessoa pessoa;
                // For an existing resident both entities are fetched again in this context, so
                // that the changes below are tracked and saved.
                if (morador == null)
                {
                    morador = new Morador();
                    pessoa = new Pessoa();
                    novaPessoa = true;
                }
                else
                {
                    morador = db.Morador.FirstOrDefault(x => x.id_local == morador.id_local);
                    pessoa = db.Pessoa.FirstOrDefault(x => x.id_local == morador.pessoa_id_local);
                }


                // The block may have been deactivated since the combo was loaded. For a new
                // record, morador goes back to null so the next click still creates one.
                if (db.Bloco.FirstOrDefault(x => x.bloco == (int)cbBloco.SelectedValue).ativo == false)
                {
                    MessageBoxPersonalizada.Show(this, "Esse bloco não está mais ativo, selecione outro bloco.", "Erro", "error");
                    cbBloco.IsEnabled = true;
                    cbBloco.Style = (Style)FindResource("cbStyle");
                    if (novaPessoa)
                        morador = null;
                    return;
                }

                if (db.Unidade.FirstOrDefault(x => x.unidade == (int)cbUnidade.SelectedValue).ativo == false)
                {
                    MessageBoxPersonalizada.Show(this, "Essa unidade não está mais ativa, selecione outra unidade.", "Erro", "error");
                    if (novaPessoa)
                        morador = null;
                    return;
                }

                int idUnidade = int.Parse(cbUnidade.SelectedValue.ToString());
                // Only for a person not yet saved: rejects the name if an active resident in the
                // same unit already has it, ignoring case, so "ana souza" clashes with "Ana
                // Souza".
                if (pessoa.id_local == 0)
                {
                    bool existePessoa = db.Morador.Any(x => x.ativo && x.pessoa_id_local != null && x.pessoa.nome.ToLower() == tbNome.Text.ToLower() && x.unidade_id == idUnidade);
                    if (existePessoa)
                    {
                        MessageBoxPersonalizada.Show(this, "Já existe uma pessoa cadastrada com este nome nesta unidade.", "Erro", "error");
                        morador = null;
                        return;
                    }
                }

                pessoa.nome = Util.PrimeiraEmMaiusculo(tbNome.Text.Trim());
                // The CPF is stored as digits only, so "123.456.789-09" becomes "12345678909".
                pessoa.cpf = mtbCPF.Text.Replace("-", "").Replace(" ", "").Replace("_", "").Replace("(", "").Replace(")", "").Replace(".", "");
                pessoa.rg = tbRg.Text;
                pessoa.emissor = tbEmissor.Text;
                pessoa.telefone1 = mtbTelefone1.Text.Replace("-", "").Replace(" ", "").Replace("_", "").Replace("(", "").Replace(")", "");
                pessoa.telefone2 = mtbTelefone2.Text.Replace("-", "").Replace(" ", "").Replace("_", "").Replace("(", "").Replace(")", "");
                pessoa.email = tbEmail.Text;

                pessoa.sexo = cbGenero.SelectedValue?.ToString();
                pessoa.observacao = tbObservacoes.Text;

                // A parsable date before 1900-01-01 is rejected. Input that does not parse and has
                // no digits clears the date, and partial input that does not parse leaves the
                // stored date unchanged.
                if (DateTime.TryParse(mtbDataNascimento.Text, out DateTime dataNascimento))
                {
                    if (dataNascimento < new DateTime(1900, 1, 1))
                    {
                        MessageBoxPersonalizada.Show(this, "Data de nascimento inválida.", "Erro", "error");
                        if (novaPessoa)
                            morador = null;
                        return;
                    }
                    pessoa.dt_nascimento = dataNascimento;
                }
                else if (String.IsNullOrWhiteSpace(Util.GetOnlyNumbers(mtbDataNascimento.Text)))
                {
                    pessoa.dt_nascimento = null;
                }


                if (!string.IsNullOrWhiteSpace(caminhoNovaFoto))
                {
                    pessoa.foto = caminhoNovaFoto;
                }
                // Clearing sincronizado marks the record as changed; the devices and the Morador
                // below are marked the same way.
                pessoa.sincronizado = false;


                // The condominium is taken from the chosen unit's block, not from cbCondominio.
                int idCondominio = db.Unidade.Where(x => x.unidade == idUnidade).Select(x => x.bloco.condominio_id).FirstOrDefault();

                // A new Pessoa is saved first so that its generated id_local exists before it is
                // assigned to morador.pessoa_id_local.
                if (novaPessoa)
                {
                    pessoa.ativo = true;
                    pessoa.dt_insert = DateTime.Now;
                    pessoa.origem = "CA";
                    pessoa.pessoa_cadastro = GlobalVariables.PessoaLogada?.pessoa;
                    pessoa.condominio_id = idCondominio;
                    db.Pessoa.Add(pessoa);
                    db.SaveChanges();
                    morador.pessoa_id_local = pessoa.id_local;
                }
                else
                {
                    pessoa.dt_update = DateTime.Now;
                }

                morador.morador_tipo_id = int.Parse(cbTipo.SelectedValue.ToString());
                morador.unidade_id = idUnidade;
                morador.sincronizado = false;

                // Each device of the resident follows the resident to the chosen unit and is
                // marked for sync.
                List<MiveMex.DB.Model.Dispositivo> listaDisp = db.Dispositivo.Where(x => x.morador_id_local == morador.id_local).ToList();
                foreach (MiveMex.DB.Model.Dispositivo disp in listaDisp)
                {
                    disp.unidade_id = idUnidade;
                    disp.dt_update = DateTime.Now;
                    disp.sincronizado = false;
                }

                if (novaPessoa)
                {
                    morador.dt_insert = DateTime.Now;
                    morador.origem = "CA";
                    morador.pessoa_cadastro = GlobalVariables.PessoaLogada?.pessoa;
                    morador.ativo = true;
                    morador.condominio_id = idCondominio;
                    db.Morador.Add(morador);
                }
                else
                {
                    morador.dt_update = DateTime.Now;
                }

                // Saves the Morador, the devices, and the Pessoa changes for an existing person in
                // one call.
                db.SaveChanges();

                // The gallery entry is written after the save because it is keyed by
                // morador.id_local, which a new record receives only then; CarregarDadosEdicao
                // below loads the image again.
                if (!string.IsNullOrWhiteSpace(caminhoNovaFoto))
                {
                    imFoto.ImageSource = null;
                    GaleriaRepository.AddOrUpdate(morador.id_local, null, null, File.ReadAllBytes(caminhoNovaFoto), null, null);
                }

                MoradorCadastrado?.Invoke(morador);

                // Reloading from the database shows the normalized values and switches a new
                // record into edit mode, which makes the add-device button visible.
                CarregarDadosEdicao();
                lvCredencial.CarregarDispositivos();

                tbMensagem.Text = "Morador cadastrado com sucesso";

            }
        }

        /// <summary>
        /// Opens a device for editing only with update permission on the device module; for the two
        /// condominium ids listed, only users whose nivel is 30 get through.
        /// </summary>
        private void ExibirDispositivo(int dispositivoId, int moradorId)
        {
            if (!Util.VerificarPermissao(GlobalVariables.PessoaLogada.nivel, "VDS.CAPESSOA", "UPD"))
                return;

            if (GlobalVariables.PessoaLogada?.nivel != 30 && (GlobalVariables.ID_CONDOMINIO == 948 || GlobalVariables.ID_CONDOMINIO == 1385))
            {
                return;
            }

            novoDispositivo = new NovoDispositivo(dispositivoId, moradorId);
            novoDispositivo.DispositivoCadastrado += DispositivoCadastrado_DispositivoCadastrado;
            novoDispositivo.Owner = this;
            novoDispositivo.ShowDialog();
        }

        /// <summary>
        /// Called when a device dialog reports a saved device: it refreshes the credential list
        /// and, if the person has a photo, reloads it from the gallery.
        /// </summary>
        private void DispositivoCadastrado_DispositivoCadastrado(MiveMex.DB.Model.Dispositivo dispositivo)
        {
            if (morador != null)
                lvCredencial.carregaMorador(morador);

            lvCredencial.CarregarDispositivos();

            tbMensagem.Text = "Credencial cadastrada com sucesso";

            using (var db = new IntegradorDbContext())
            {
                var pessoa = db.Pessoa.FirstOrDefault(x => x.id_local == morador.pessoa_id_local);
                if (pessoa.foto != null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        var caminhoImagem = GaleriaRepository.GetImagePath(morador.id_local, null, null, false);

                        if (caminhoImagem != null)
                            imFoto.ImageSource = new BitmapImage(new Uri(caminhoImagem));
                        else
                            imFoto.ImageSource = new BitmapImage(new Uri(GlobalVariables.FOTO_PADRAO_MORADOR));
                    });
                }
            }
        }

        /// <summary>
        /// Index 0 disables the type combo. For any newly selected unit its type picks the
        /// permission module for the buttons: unit type 4 checks save against insert in the
        /// employee module, while other types use update in the resident module. The same unit type
        /// then selects the type list.
        /// </summary>
        private void CbUnidade_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbUnidade.SelectedIndex != -1)
            {
                if (cbUnidade.SelectedIndex == 0)
                {
                    cbTipo.IsEnabled = false;
                    cbTipo.Style = (Style)FindResource("cbStyleDesabilitado");
                }
                else
                {
                    cbTipo.IsEnabled = true;
                    cbTipo.Style = (Style)FindResource("cbStyle");
                }
            }

            if (e.AddedItems.Count > 0)
            {
                using (var db = new IntegradorDbContext())
                {
                    int unidadeId = Combo.GetNewSelectedValue(e.AddedItems);
                    // A unit id with no row gives 0, so no resident types are loaded for it.
                    var tipo = db.Unidade.Where(x => x.unidade == unidadeId).Select(x => x.tipo).FirstOrDefault();
                    if (tipo == 4) //FUNCIONARIO
                    {
                        Util.VerificarPermissao(GlobalVariables.PessoaLogada.nivel, "VDS.ADM.USUARIOS.CADFUNCIONARIO", ref btExcluir, "DEL");
                        Util.VerificarPermissao(GlobalVariables.PessoaLogada.nivel, "VDS.ADM.USUARIOS.CADFUNCIONARIO", ref btSalvar, "INS");
                    }
                    else
                    {
                        Util.VerificarPermissao(GlobalVariables.PessoaLogada.nivel, "VDS.COND.MORADOR", ref btExcluir, "DEL");
                        Util.VerificarPermissao(GlobalVariables.PessoaLogada.nivel, "VDS.COND.MORADOR", ref btSalvar, "UPD");
                    }
                    CarregarTipos(tipo);
                }
            }
        }

        /// <summary>
        /// Brings the owner window back to the front when this one closes; Owner must have been set
        /// by the caller.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Owner.Activate();
        }

        /// <summary>
        /// Deactivates the resident after a yes/no confirmation. It refuses while the resident
        /// still has any active device, then marks both Morador and Pessoa inactive and unsynced,
        /// saves, raises MoradorCadastrado with null and closes.
        /// </summary>
        private void BtExcluir_Click(object sender, RoutedEventArgs e)
        {
            if (morador == null)
                return;

            var result = MessageBoxPersonalizada.Show(this, "Apagar morador \"" + tbNome.Text + "\"?", "Atenção", "warning", "YesNo");
            if (result == MessageBoxResult.Yes)
            {
                using (var db = new IntegradorDbContext())
                {
                    if (db.Dispositivo.Any(x => x.morador_id_local == morador.id_local && x.ativo == true))
                    {
                        MessageBoxPersonalizada.Show(this, "Essa morador possui credenciais cadastradas. \nPara confirmar a exclusão, remova as credenciais", "Atenção", "warning", "OK");
                        return;
                    }

                    Morador mor = db.Morador.FirstOrDefault(x => x.id_local == morador.id_local);
                    if (mor == null)
                        return;

                    mor.ativo = false;
                    mor.pessoa_exclusao = GlobalVariables.PessoaLogada?.pessoa;
                    mor.dt_update = DateTime.Now;
                    mor.sincronizado = false;

                    Pessoa pessoa = db.Pessoa.FirstOrDefault(x => x.id_local == morador.pessoa_id_local);
                    if (pessoa == null)
                        return;

                    pessoa.ativo = false;
                    pessoa.dt_update = DateTime.Now;
                    pessoa.sincronizado = false;


                    db.SaveChanges();

                    MoradorCadastrado?.Invoke(null);

                    Close();


                }
            }
        }

        /// <summary>
        /// Each masked box passes its mask kind ("telefone", "dtNascimento", "documento") to
        /// Util.posicionarCursor when clicked.
        /// </summary>
        private void MtbTelefone1_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Util.posicionarCursor(ref mtbTelefone1, ref e, "telefone");
        }

        private void MtbTelefone2_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Util.posicionarCursor(ref mtbTelefone2, ref e, "telefone");
        }

        private void MtbDataNascimento_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Util.posicionarCursor(ref mtbDataNascimento, ref e, "dtNascimento");
        }

        /// <summary>
        /// Opens the gallery image for the current resident at full size in a modal window.
        /// </summary>
        private void AumentaFoto_Click(object sender, RoutedEventArgs e)
        {
            using (var db = new IntegradorDbContext())
            {

                fotoGrande = new FotoGrande(GaleriaRepository.GetImagePath(morador.id_local, null, null, false));
            }

            fotoGrande.Owner = this;
            fotoGrande.ShowDialog();
        }

        private void MtbCPF_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Util.posicionarCursor(ref mtbCPF, ref e, "documento");
        }

        /// <summary>
        /// Public entry points that forward biometric capture results and status to the open device
        /// dialog; they do nothing when no dialog has been opened.
        /// </summary>
        public void FinalizarCapturaBiometria(long user_id, string templateImage64)
        {
            if (novoDispositivo != null)
            {
                novoDispositivo.FinalizarCapturaBiometria(user_id, templateImage64);
            }
        }

        public void AtualizarStatusCapturaBiometria(long user_id, string mensagem, bool erro = false)
        {
            if (novoDispositivo != null)
            {
                novoDispositivo.AtualizarStatusCapturaBiometria(user_id, mensagem, erro);
            }
        }

        /// <summary>
        /// Only an active device can be deleted. After the user confirms the prompt with its
        /// serial, the deletion is left to DispositivoController and the list is refreshed.
        /// </summary>
        private void ExcluirDispositivo(int dispositivoId)
        {
            using (var db = new IntegradorDbContext())
            {
                var dispositivo = db.Dispositivo.FirstOrDefault(x => x.id_local == dispositivoId && x.ativo == true);

                if (dispositivo == null)
                    return;

                var result = MessageBoxPersonalizada.Show(this, "Apagar dispositivo " + dispositivo.serial + "?", "Atenção", "warning", "YesNo");

                if (result == MessageBoxResult.Yes)
                {
                    DispositivoController.ExcluirDispositivo(dispositivoId);
                    lvCredencial.CarregarDispositivos();
                }
            }
        }

        /// <summary>
        /// Public version of ExibirDispositivo, with the same permission and condominium checks
        /// before the dialog is opened.
        /// </summary>
        public void EditarDispositivo(int dispositivoId, int moradorId)
        {
            if (!Util.VerificarPermissao(GlobalVariables.PessoaLogada.nivel, "VDS.CAPESSOA", "UPD"))
                return;

            if (GlobalVariables.PessoaLogada?.nivel != 30 && (GlobalVariables.ID_CONDOMINIO == 948 || GlobalVariables.ID_CONDOMINIO == 1385))
            {
                return;
            }

            novoDispositivo = new NovoDispositivo(dispositivoId, moradorId);
            novoDispositivo.DispositivoCadastrado += DispositivoCadastrado_DispositivoCadastrado;
            novoDispositivo.Owner = this;
            novoDispositivo.ShowDialog();
        }

        /// <summary>
        /// Opens the error detail dialog for one device, looked up by its local id.
        /// </summary>
        private void StatusDispositivo(int dispositivoIdLocal)
        {
            using (var db = new IntegradorDbContext())
            {
                var dispositivo = db.Dispositivo.FirstOrDefault(x => x.id_local == dispositivoIdLocal);

                DetalheErroDispositivo detalheErros = new DetalheErroDispositivo(dispositivo.id_local, true, null, null, null, false);
                detalheErros.Owner = this;
                detalheErros.ShowDialog();
            }
        }

        /// <summary>
        /// Blocks any typed text that Util.SomenteLetras rejects, the same rule BtSalvar_Click
        /// applies to the whole name.
        /// </summary>
        private void tbNome_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !(Util.SomenteLetras(e.Text));
        }

        /// <summary>
        /// Ctrl+V is cancelled when the clipboard text does not pass Util.SomenteLetras.
        /// </summary>
        private void tbNome_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control && e.Key == Key.V)
            {
                if (!Util.SomenteLetras(Clipboard.GetText()))
                {
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Changing the condominium reloads its blocks with nothing preselected.
        /// </summary>
        private void cbCondominio_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Combo.CarregarBlocos(ref cbBloco, Combo.GetNewSelectedValue(e.AddedItems), null);
        }
        /// <summary>
        /// A plain row model nested in this window; its name matches the database model, which is
        /// why the code above writes that one with its full namespace.
        /// </summary>
        public class Dispositivo
        {
            public string Serial { get; set; }
            public string Numero { get; set; }
            public string Tipo { get; set; }
            public string Identificador { get; set; }
            public string UltimoAcesso { get; set; }
        }

        /// <summary>
        /// A row model for an access event, with every field kept as a string.
        /// </summary>
        public class EventoMorador
        {
            public string Receptor { get; set; }
            public string Serial { get; set; }
            public string Data { get; set; }
        }

        /// <summary>
        /// A row model for the device grid, which keeps the type as an enum and shows it through
        /// TipoNome.
        /// </summary>
        private class DispositivoRow
        {
            public int Id_local { get; set; }
            public string Serial { get; set; }
            public string Numero { get; set; }
            public TipoDispositivo Tipo { get; set; }
            public string TipoNome
            {
                // TAG is shown as "CARTÃO" and BIOMETRIA as "BIOMETRIA"; any other value uses its
                // enum name.
                get { return Tipo == TipoDispositivo.TAG ? "CARTÃO" : Tipo == TipoDispositivo.BIOMETRIA ? "BIOMETRIA" : Tipo.ToString(); }
                private set { TipoNome = value; }
            }
            public string Identificador { get; set; }
            public DateTime? UltimoAcesso { get; set; }
            public string PessoaExcluiu { get; set; }
            public DateTime? DataExclusao { get; set; }
            public string NomeCadastrou { get; set; }
            public DateTime? DataCadastrou { get; set; }
        }
    }
}
