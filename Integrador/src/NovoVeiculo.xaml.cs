/*
 * A WPF window that registers, edits or deletes a vehicle, stored as a Morador row linked to a
 * Veiculo row, and lists and manages the vehicle's credentials through lvCredencial. The
 * constructor checks permissions, fills the combos, loads the Morador when an id is given and
 * calls CarregarDadosEdicao to copy it into the controls. Selection handlers chain the combos
 * (condominium to block to unit to owner, and vehicle type to brand to model). A photo picked from
 * disk or taken by camera is held in caminhoNovaFoto until BtSalvar_Click stores it. The morador
 * field is shared state: null means a new vehicle, and after the first save it holds the saved
 * row, so later saves edit it.
 */
using Integrador.Connectivity.SignalR.Client;
using Integrador.Controller;
using MiveMex.Support;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using DB = MiveMex.DB;
using Model = MiveMex.DB.Model;
using Enumeration = MiveMex.Enumeration;
using Support = MiveMex.Support;

namespace Integrador
{
    public partial class NovoVeiculo : Window
    {
        /// <summary>
        /// Raised with the saved Morador after BtSalvar_Click and with null after BtExcluir_Click,
        /// so listeners can tell a save from a deletion.
        /// </summary>
        public event MoradorCadastrado MoradorCadastrado;
        /// <summary>
        /// Results of the insert permission checks made in the constructor for the vehicle and
        /// person access areas.
        /// </summary>
        private bool permicaoCadastraCAVeiculo = false;
        private bool permicaoCadastraCAMorador = false;
        /// <summary>
        /// permiteIncluirDisp takes the insert check made at the end of the constructor;
        /// permiteExcluirDisp keeps its default here.
        /// </summary>
        private bool permiteIncluirDisp = false, permiteExcluirDisp = false;
        /// <summary>
        /// Path of the JPEG chosen or captured for this vehicle; SalvarFoto returns it and
        /// BtSalvar_Click writes it into veiculo.foto.
        /// </summary>
        private string caminhoNovaFoto;
        private NovaFoto novaFoto;
        private FotoGrande fotoGrande;
        /// <summary>
        /// Null while the window shows a new vehicle; otherwise the Morador row that carries the
        /// vehicle, found by id_local.
        /// </summary>
        private MiveMex.DB.Model.Morador morador;
        private SortableBindingList<DispositivoRow> listaDispositivos, listaDispositivosExcluidos;
        private NovoDispositivo novoDispositivo;

        /// <summary>
        /// moradorIdLocal selects an existing vehicle to edit; null, or an id with no matching row,
        /// leaves morador null and the form opens empty.
        /// </summary>
        public NovoVeiculo(int? moradorIdLocal = null)
        {
            InitializeComponent();

            CloseButton.Click += (s, e) => this.Close();

            // The buttons are passed by ref so the permission helper can change them for the
            // logged user's level.
            Utility.Util.VerificarPermissao(GlobalVariables.PessoaLogada.nivel, "VDS.COND.AUTOMOVEL", ref btExcluir, "DEL");
            Utility.Util.VerificarPermissao(GlobalVariables.PessoaLogada.nivel, "VDS.COND.AUTOMOVEL", ref btSalvar, "UPD");

            // Brands load for whichever radio button is already checked; with none checked GetTipo
            // gives -1 and the query filters on tipo_id -1.
            CarregarMarcas(GetTipo());
            CarregarCores();
            // In the .NET mask syntax L needs a letter, 0 a digit and & any character, so the
            // field takes three letters, a dash, a digit, any character and two digits.
            maskTbPlaca.Mask = "LLL-0&00";
            this.permicaoCadastraCAVeiculo = Utility.Util.VerificarPermissao(GlobalVariables.PessoaLogada.nivel, "VDS.CAVEICULO", "INS");
            this.permicaoCadastraCAMorador = Utility.Util.VerificarPermissao(GlobalVariables.PessoaLogada.nivel, "VDS.CAPESSOA", "INS");
            using (var db = new DB.IntegradorDbContext())
            {
                if (moradorIdLocal.HasValue)
                {
                    morador = db.Morador.FirstOrDefault(x => x.id_local == moradorIdLocal);
                }

                Utility.Combo.CarregarComboCondominio(ref cbCondominio, true);
                // With a condominium list the selector is shown and its selection loads the blocks
                // through cbCondominio_SelectionChanged; otherwise blocks load straight from the
                // single ID_CONDOMINIO, preselecting the Morador's block.
                if (GlobalVariables.LISTA_CONDOMINIO_ID?.Any() == true)
                {
                    spCondominio.Visibility = Visibility.Visible;
                    if (GlobalVariables.CONDOMINIO_SELECIONADO != null)
                    {
                        cbCondominio.SelectedValue = GlobalVariables.CONDOMINIO_SELECIONADO;
                    }
                }
                else
                {
                    Utility.Combo.CarregarBlocos(ref cbBloco, GlobalVariables.ID_CONDOMINIO, morador?.unidade?.bloco_id);
                }

                if (morador != null)
                {
                    lvCredencial.carregaMorador(morador);
                }
                // Runs after the combos are filled, so the SelectedValue assignments inside it
                // find matching items.
                CarregarDadosEdicao();
                lvCredencial.CarregarDispositivos();
                if (morador != null)
                {
                    // The enlarge-photo background is hidden when the linked vehicle has no stored
                    // photo, and always for a new vehicle.
                    MiveMex.DB.Model.Veiculo veiculoMorador = db.Veiculo.FirstOrDefault(x => x.id_local == morador.veiculo_id_local);
                    if (veiculoMorador.foto == null)
                    {
                        fundoAumenta.Visibility = Visibility.Hidden;
                    }
                }
                else
                {
                    fundoAumenta.Visibility = Visibility.Hidden;
                }
            }
            permiteIncluirDisp = Utility.Util.VerificarPermissao(GlobalVariables.PessoaLogada.nivel, "VDS.CAVEICULO", ref NovoDispositivo, "INS");
        }

        /// <summary>
        /// Any chosen image is re-encoded as JPEG under FOTO_PATH with a new GUID name, then handed
        /// to the same handler as a camera capture, so both paths set caminhoNovaFoto the same way.
        /// </summary>
        private void BtUpload_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog open = new OpenFileDialog();
                open.Filter = "Image Files|*.jpg;*.jpeg;*.png;";
                if (open.ShowDialog() != true)
                    return;

                Directory.CreateDirectory(GlobalVariables.FOTO_PATH);
                // For example, a PNG chosen by the user ends up as FOTO_PATH plus a backslash and
                // something like "3f2a….jpeg".
                string path = GlobalVariables.FOTO_PATH + "\\" + Guid.NewGuid().ToString() + ".jpeg";
                using (FileStream stream = System.IO.File.OpenRead(open.FileName))
                {
                    using (Bitmap bitmap = new Bitmap(stream))
                    {
                        bitmap.Save(path, ImageFormat.Jpeg);
                    }
                }
                NovaFoto_FotoCapturada(path);
            }
            catch (Exception ex)
            {
                // The full message and stack trace go to the log; the user only sees a short
                // warning and the previous photo stays.
                Support.LogManager.Add(Enumeration.ModuloTipo.INTEGRADOR, "", Enumeration.LogTipo.ERRO, "Erro ao selecionar foto: " + ex.Message + " ----- " + ex.StackTrace);
                MessageBoxPersonalizada.Show(this, "Não foi possível carregar a imagem selecionada.", "Atenção", "warning", "OK");
            }
        }

        /// <summary>
        /// Copies the loaded Morador and its Veiculo into the controls. An inactive Morador still
        /// loads but hides the new-credential button; with no Morador the button is hidden and
        /// nothing else is filled.
        /// </summary>
        private void CarregarDadosEdicao()
        {
            if (morador == null || !morador.ativo)
            {
                NovoDispositivo.Visibility = Visibility.Hidden;
                if (morador == null)
                    return;
            }
            else
            {
                NovoDispositivo.Visibility = Visibility.Visible;
            }
            titulo.Text = "Veículo";

            using (var db = new DB.IntegradorDbContext())
            {
                MiveMex.DB.Model.Veiculo veiculo = db.Veiculo.FirstOrDefault(x => x.id_local == morador.veiculo_id_local);
                // Each SelectedValue set here fires the cascade handlers, so the block choice
                // loads the units (preselecting morador.unidade_id) before the unit itself is set,
                // and the unit loads the owners before the owner is set.
                cbCondominio.SelectedValue = veiculo.condominio_id;
                // The block is found through the Morador's unit rather than stored on the vehicle.
                cbBloco.SelectedValue = db.Unidade.Where(x => x.unidade == morador.unidade_id).Select(x => x.bloco_id).FirstOrDefault();
                cbUnidade.SelectedValue = morador.unidade_id;
                // 0 stands for no owner; BtSalvar_Click maps 0 back to null.
                cbProprietario.SelectedValue = veiculo.proprietario_morador_id_local ?? 0;
                // SetTipo only sets IsChecked, which does not raise the radio Click handlers, so
                // the brand list may still be for another type.
                SetTipo(morador.morador_tipo_id);
                cbMarca.SelectedValue = veiculo.marca_id;
                // When the brand is missing from the current list, the brands are reloaded for the
                // type SetTipo just checked and the selection is tried again.
                if (cbMarca.SelectedValue == null)
                {
                    CarregarMarcas(GetTipo());
                    cbMarca.SelectedValue = veiculo.marca_id;
                }
                cbModelo.SelectedValue = veiculo.modelo_id;
                cbCor.SelectedValue = veiculo.cor_id;
                maskTbPlaca.Text = veiculo.placa;

                if (!string.IsNullOrWhiteSpace(veiculo.foto))
                {
                    // The image path is looked up by the id_local of the Morador that owns this
                    // vehicle, not taken from veiculo.foto; a null result falls back to the
                    // default vehicle picture.
                    string path = DB.Repository.GaleriaRepository.GetImagePath(db.Morador.Where(x => x.veiculo_id_local == veiculo.id_local).Select(x => x.id_local).FirstOrDefault(), null, null, false);
                    if (path != null)
                    {
                        imFoto.ImageSource = new BitmapImage(new Uri(path));
                    }
                    else
                    {
                        imFoto.ImageSource = new BitmapImage(new Uri(GlobalVariables.FOTO_PADRAO_VEICULO));
                    }
                }
                else
                {
                    imFoto.ImageSource = new BitmapImage(new Uri(GlobalVariables.FOTO_PADRAO_VEICULO));
                }
            }
        }

        /// <summary>
        /// 31, 32 and 33 check the automobile, motorcycle and bicycle buttons; the bicycle case
        /// also relabels the field as a serial number and clears the plate mask. Any other value
        /// leaves the radio buttons as they are.
        /// </summary>
        private void SetTipo(int tipo)
        {
            switch (tipo)
            {
                case 31: rbAutomovel.IsChecked = true; break;
                case 32: rbMoto.IsChecked = true; break;
                case 33: rbBicicleta.IsChecked = true;
                    tbPlaca.Text = "Número de série";
                    maskTbPlaca.Mask = "";
                    break;
            }
        }

        /// <summary>
        /// Selection is reset to -1 after each load, so callers that need a brand must set it again
        /// afterwards, as CarregarDadosEdicao does.
        /// </summary>
        private void CarregarMarcas(int tipo)
        {
            using (var db = new DB.IntegradorDbContext())
            {
                List<ComboValues> comboList = db.VeiculoMarca.Where(x => x.tipo_id == tipo).Select(x => new ComboValues { id = x.marca, nome = x.nome }).OrderBy(x => x.nome).ToList();

                cbMarca.SelectedValuePath = "id";
                cbMarca.DisplayMemberPath = "nome";
                cbMarca.ItemsSource = comboList;
                cbMarca.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Bicycle models are listed for every brand, while motorcycle and automobile models are
        /// filtered by the chosen brand; when no radio button is checked the model combo is left
        /// unchanged.
        /// </summary>
        private void CarregarModelos(int marca)
        {
            using (var db = new DB.IntegradorDbContext())
            {
                if (rbBicicleta.IsChecked.GetValueOrDefault())
                {
                    // Sorting by name happens in memory after ToList.
                    var comboList = db.VeiculoModelo.Where(x => x.veiculoTipo_id == (int)Enumeration.VeiculoTipo.BICICLETA)
                    .Select(x => new ComboValues { id = x.modelo, nome = x.nome })
                    .ToList()
                    .OrderBy(x => x.nome);

                    cbModelo.SelectedValuePath = "id";
                    cbModelo.DisplayMemberPath = "nome";
                    cbModelo.ItemsSource = comboList;
                    cbModelo.SelectedIndex = -1;
                }
                else if (rbMoto.IsChecked.GetValueOrDefault())
                {
                    var comboList = db.VeiculoModelo.Where(x => x.marca_id == marca && x.veiculoTipo_id == (int)Enumeration.VeiculoTipo.MOTOCICLETA)
                    .Select(x => new ComboValues { id = x.modelo, nome = x.nome })
                    .ToList()
                    .OrderBy(x => x.nome);

                    cbModelo.SelectedValuePath = "id";
                    cbModelo.DisplayMemberPath = "nome";
                    cbModelo.ItemsSource = comboList;
                    cbModelo.SelectedIndex = -1;
                }
                else if (rbAutomovel.IsChecked.GetValueOrDefault())
                {
                    var comboList = db.VeiculoModelo.Where(x => x.marca_id == marca && x.veiculoTipo_id == (int)Enumeration.VeiculoTipo.AUTOMOVEL)
                    .Select(x => new ComboValues { id = x.modelo, nome = x.nome })
                    .OrderBy(x => x.nome)
                    .ToList()
                    .OrderBy(x => x.nome);

                    cbModelo.SelectedValuePath = "id";
                    cbModelo.DisplayMemberPath = "nome";
                    cbModelo.ItemsSource = comboList;
                    cbModelo.SelectedIndex = -1;
                }
            }
        }

        /// <summary>
        /// Colours do not depend on type or brand, so they load once in the constructor.
        /// </summary>
        private void CarregarCores()
        {
            using (var db = new DB.IntegradorDbContext())
            {
                var comboList = db.VeiculoCor.Select(x => new ComboValues { id = x.cor, nome = x.nome }).OrderBy(x => x.nome).ToList();

                cbCor.SelectedValuePath = "id";
                cbCor.DisplayMemberPath = "nome";
                cbCor.ItemsSource = comboList;
                cbCor.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Credentials can only be added once the vehicle has been saved, because the new device is
        /// tied to morador.id_local.
        /// </summary>
        private void NovoDispositivo_Click(object sender, RoutedEventArgs e)
        {
            if (morador == null)
                return;

            var janelaDispositivo = new NovoDispositivo(null, morador.id_local);
            // The dialog is also registered on the main window while it is open.
            GlobalVariables.MainWindow.novoDispositivo = janelaDispositivo;
            janelaDispositivo.DispositivoCadastrado += DispositivoCadastrado_DispositivoCadastrado;

            janelaDispositivo.Owner = this;
            janelaDispositivo.ShowDialog();
        }

        /// <summary>
        /// The current image is kept because camera previews overwrite imFoto while the dialog is
        /// open; on cancel it is put back.
        /// </summary>
        private void NovaFoto_Click(object sender, RoutedEventArgs e)
        {
            var fotoAnterior = imFoto.ImageSource;
            novaFoto = new NovaFoto(false);
            novaFoto.FotoCapturada += NovaFoto_FotoCapturada;
            // Each preview frame is shown live in the vehicle's photo.
            novaFoto.RtspComponente.NovaFotoPreview += NovaFoto_Preview;

            novaFoto.Owner = this;
            if (novaFoto.ShowDialog() != true)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    try
                    {
                        imFoto.ImageSource = fotoAnterior;
                    }
                    catch (Exception ex)
                    {
                        Support.LogManager.Add(Enumeration.ModuloTipo.INTEGRADOR, "", Enumeration.LogTipo.ALERTA, "Erro ao resertar foto anterior:" + ex.Message + "----" + ex.StackTrace);
                    }
                });
            }
        }

        /// <summary>
        /// caminhoNovaFoto is set only after the image has loaded into imFoto, so a path that fails
        /// to load is not saved with the vehicle.
        /// </summary>
        private void NovaFoto_FotoCapturada(string caminhoImagem)
        {
            Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        imFoto.ImageSource = new System.Windows.Media.Imaging.BitmapImage(new Uri(caminhoImagem));
                    });
                    caminhoNovaFoto = caminhoImagem;
                }
                catch (Exception)
                {
                    MessageBoxPersonalizada.Show(this, "Não foi possível obter a foto, tente novamente.", "Atenção", "warning", "OK");
                }
            });
        }

        /// <summary>
        /// Non-bitmap sources are ignored; BeginInvoke queues the update without waiting for the UI
        /// thread.
        /// </summary>
        private void NovaFoto_Preview(System.Windows.Controls.Image imgPreview)
        {
            var src = imgPreview.Source as BitmapSource;
            if (src == null)
                return;
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                imFoto.ImageSource = src;
            }));
        }

        /// <summary>
        /// The first block entry disables and clears both the unit and owner combos; any other
        /// block enables the unit combo and loads its units, preselecting the Morador's unit.
        /// </summary>
        private void CbBloco_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbBloco.SelectedIndex != -1)
            {
                if (cbBloco.SelectedIndex == 0)
                {
                    cbUnidade.SelectedIndex = -1;
                    cbUnidade.IsEnabled = false;
                    cbUnidade.Style = FindResource("cbStyleDesabilitado") as Style;

                    cbProprietario.SelectedIndex = -1;
                    cbProprietario.IsEnabled = false;
                    cbProprietario.Style = FindResource("cbStyleDesabilitado") as Style;
                }
                else
                {
                    cbUnidade.IsEnabled = true;
                    cbUnidade.Style = FindResource("cbStyle") as Style;
                    Utility.Combo.CarregarUnidades(Utility.Combo.GetNewSelectedValue(e.AddedItems), ref cbUnidade, morador?.unidade_id);
                }
            }
        }

        /// <summary>
        /// The first unit entry disables the owner combo; any other unit loads its residents as
        /// owner choices.
        /// </summary>
        private void CbUnidade_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbUnidade.SelectedIndex != -1)
            {
                if (cbUnidade.SelectedIndex == 0)
                {
                    cbProprietario.IsEnabled = false;
                    cbProprietario.Style = FindResource("cbStyleDesabilitado") as Style;
                }
                else
                {
                    cbProprietario.IsEnabled = true;
                    cbProprietario.Style = FindResource("cbStyle") as Style;
                    Utility.Combo.CarregarMoradores(ref cbProprietario, Utility.Combo.GetNewSelectedValue(e.AddedItems), false, true, true, false);
                }
            }
        }

        /// <summary>
        /// Returns -1 when no radio button is checked; BtSalvar_Click stores this value into both
        /// tipo_id and morador_tipo_id.
        /// </summary>
        private int GetTipo()
        {
            if (rbAutomovel.IsChecked.GetValueOrDefault())
            {
                return (int)Enumeration.VeiculoTipo.AUTOMOVEL;
            }
            else if (rbMoto.IsChecked.GetValueOrDefault())
            {
                return (int)Enumeration.VeiculoTipo.MOTOCICLETA;
            }
            else if (rbBicicleta.IsChecked.GetValueOrDefault())
            {
                return (int)Enumeration.VeiculoTipo.BICICLETA;
            }
            return -1;
        }

        /// <summary>
        /// Picking a brand enables the model combo and reloads models for that brand and the
        /// checked type.
        /// </summary>
        private void CbMarca_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (cbMarca.SelectedIndex != -1)
            {
                cbModelo.IsEnabled = true;
                cbModelo.Style = FindResource("cbStyle") as Style;
                CarregarModelos(Utility.Combo.GetNewSelectedValue(e.AddedItems));
            }
        }

        /// <summary>
        /// Returns the pending photo path, or null when there is none so the stored photo is kept.
        /// </summary>
        private string SalvarFoto()
        {
            if (!string.IsNullOrWhiteSpace(caminhoNovaFoto))
            {
                // Only when Conectar_equipamentos is false are the files also sent through the
                // SignalR hub, on a background task whose outcome the save does not wait for.
                if (!GlobalVariables.Conectar_equipamentos)
                {

                    Task.Factory.StartNew(() =>
                    {
                        // Two uploads are made: the file name itself and the name with "_c"
                        // removed, each read from the matching path; for "x\abc_c.jpeg" they are
                        // "abc_c.jpeg" and "abc.jpeg".
                        HubClientController.SalvarImagemString64(caminhoNovaFoto.Split('\\')[caminhoNovaFoto.Split('\\').Length - 1], MiveMex.Util.CreateString64(caminhoNovaFoto));
                        HubClientController.SalvarImagemString64(caminhoNovaFoto.Split('\\')[caminhoNovaFoto.Split('\\').Length - 1].Replace("_c", ""), MiveMex.Util.CreateString64(caminhoNovaFoto.Replace("_c", "")));
                    });
                }
                return caminhoNovaFoto;
            }
            return null;
        }

        /// <summary>
        /// Needs update permission on people; beyond that the dialog opens only for level 30 or
        /// when ID_CONDOMINIO is neither 948 nor 1385.
        /// </summary>
        private void ExibirDispositivo(int dispositivoId, int moradorId)
        {
            if (!Utility.Util.VerificarPermissao(GlobalVariables.PessoaLogada.nivel, "VDS.CAPESSOA", "UPD"))
                return;

            if (GlobalVariables.PessoaLogada?.nivel == 30 || !(GlobalVariables.ID_CONDOMINIO == 948 || GlobalVariables.ID_CONDOMINIO == 1385))
            {
                novoDispositivo = new NovoDispositivo(dispositivoId, moradorId);
                novoDispositivo.DispositivoCadastrado += DispositivoCadastrado_DispositivoCadastrado;

                novoDispositivo.Owner = this;
                novoDispositivo.ShowDialog();
            }
        }

        /// <summary>
        /// After a credential is saved, the list is rebuilt for the current Morador and a success
        /// message is shown.
        /// </summary>
        private void DispositivoCadastrado_DispositivoCadastrado(MiveMex.DB.Model.Dispositivo dispositivo)
        {
            if (morador != null)
            {
                lvCredencial.carregaMorador(morador);
            }
            lvCredencial.CarregarDispositivos();
            tbMensagem.Text = "Credencial Cadastrada com Sucesso";
        }

        /// <summary>
        /// Brings the owner window back to the front; it relies on Owner having been set by whoever
        /// opened this window.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Owner.Activate();
        }

        /// <summary>
        /// Only active devices can be removed; the user confirms by the device serial before
        /// DispositivoController deletes it and the list reloads.
        /// </summary>
        private void ExcluirDispositivo(int dispositivoId)
        {
            using (var db = new DB.IntegradorDbContext())
            {
                var disp = db.Dispositivo.FirstOrDefault(x => x.id_local == dispositivoId && x.ativo);
                if (disp == null)
                    return;
                if (MessageBoxPersonalizada.Show(this, string.Format("Apagar dispositivo {0}?", disp.serial), "Atenção", "warning", "YesNo") == MessageBoxResult.Yes)
                {
                    Controller.DispositivoController.ExcluirDispositivo(dispositivoId);
                    lvCredencial.CarregarDispositivos();
                }
            }
        }

        /// <summary>
        /// Public entry with the same permission and level/condominium gate as ExibirDispositivo.
        /// </summary>
        public void EditarDispositivo(int dispositivoId, int moradorId)
        {
            if (!Utility.Util.VerificarPermissao(GlobalVariables.PessoaLogada.nivel, "VDS.CAPESSOA", "UPD"))
                return;
            if (GlobalVariables.PessoaLogada?.nivel == 30 || !(GlobalVariables.ID_CONDOMINIO == 948 || GlobalVariables.ID_CONDOMINIO == 1385))
            {
                novoDispositivo = new NovoDispositivo(dispositivoId, moradorId);
                novoDispositivo.DispositivoCadastrado += DispositivoCadastrado_DispositivoCadastrado;

                novoDispositivo.Owner = this;
                novoDispositivo.ShowDialog();
            }
        }

        /// <summary>
        /// Opens the error details for one device as a modal dialog.
        /// </summary>
        private void StatusDispositivo(int dispositivoId)
        {
            DetalheErroDispositivo detalheErroDispositivo = new DetalheErroDispositivo(dispositivoId, true);
            detalheErroDispositivo.Owner = this;
            detalheErroDispositivo.ShowDialog();
        }

        /// <summary>
        /// Saves the vehicle and the Morador row of its unit that carries it (morador_tipo_id is the vehicle type), new
        /// or edited, then tells the listeners and reloads the form.
        /// </summary>
        private void BtSalvar_Click(object sender, RoutedEventArgs e)
        {
            // Only block, unit and brand are required; model, colour and plate may be empty.
            Control[] toValidate = new Control[] { cbBloco, cbUnidade, cbMarca };
            if (!Validation.Validate(ref toValidate))
            {
                MessageBoxPersonalizada.Show(this, "Preencha os campos obrigatórios", "Não foi possível salvar", "error", "OK");
                return;
            }

            using (var db = new DB.IntegradorDbContext())
            {
                // The unit id comes from the combo's value rendered as a string, and the
                // condominium is derived from that unit's block, not from cbCondominio.
                int idUnidade = int.Parse(cbUnidade.SelectedValue.ToString());
                int idCondominio = db.Unidade.Where(x => x.unidade == idUnidade).Select(x => x.bloco.condominio_id).FirstOrDefault();
                MiveMex.DB.Model.Veiculo veiculo;
                if (morador == null)
                {
                    // A new vehicle creates both rows together; the Veiculo is linked through the
                    // navigation property, so adding the Morador inserts both.
                    veiculo = new MiveMex.DB.Model.Veiculo { ativo = true, dt_insert = DateTime.Now, origem = "CA", pessoa_cadastro = GlobalVariables.PessoaLogada?.pessoa, condominio_id = idCondominio };
                    morador = new MiveMex.DB.Model.Morador { ativo = true, dt_insert = DateTime.Now, origem = "CA", pessoa_cadastro = GlobalVariables.PessoaLogada?.pessoa, condominio_id = idCondominio, veiculo = veiculo };
                    db.Morador.Add(morador);
                }
                else
                {
                    // The edited Morador is reloaded in this context so its changes are tracked,
                    // and the field now points to the tracked instance.
                    morador = db.Morador.FirstOrDefault(x => x.id_local == morador.id_local);
                    veiculo = db.Veiculo.FirstOrDefault(x => x.id_local == morador.veiculo_id_local);
                    morador.dt_update = veiculo.dt_update = DateTime.Now;
                }

                veiculo.tipo_id = GetTipo();
                veiculo.marca_id = cbMarca.SelectedValue as int?;
                veiculo.modelo_id = cbModelo.SelectedValue as int?;
                veiculo.cor_id = cbCor.SelectedValue as int?;
                // The mask's prompt and dash are stripped and letters uppercased, e.g. "abc-1d23"
                // becomes "ABC1D23" and a half-filled "AB_-____" becomes "AB".
                veiculo.placa = maskTbPlaca.Text?.Replace("_", "").Replace("-", "").Trim().ToUpper();
                var proprietario = cbProprietario.SelectedValue as int?;
                // The no-owner entry (0) is stored as null.
                veiculo.proprietario_morador_id_local = proprietario == 0 ? null : proprietario;
                var foto = SalvarFoto();
                if (foto != null)
                    veiculo.foto = foto;
                // Both rows are flagged unsynchronised so they are picked up for synchronisation.
                veiculo.sincronizado = false;

                morador.unidade_id = idUnidade;
                // morador_tipo_id mirrors the vehicle type; CarregarDadosEdicao reads it back
                // through SetTipo.
                morador.morador_tipo_id = veiculo.tipo_id;
                morador.sincronizado = false;
                db.SaveChanges();

                // Runs after SaveChanges so a new Morador has its id_local before the photo bytes
                // are stored in the gallery.
                if (foto != null)
                    DB.Repository.GaleriaRepository.AddOrUpdate(morador.id_local, null, null, File.ReadAllBytes(foto), null, null);

                MoradorCadastrado?.Invoke(morador);
                // Reloading shows the saved values and, for a new vehicle, now enables the
                // credential button.
                CarregarDadosEdicao();
                lvCredencial.carregaMorador(morador);
                lvCredencial.CarregarDispositivos();
                tbMensagem.Text = "Veículo salvo com sucesso";
            }
        }

        /// <summary>
        /// Soft delete: both rows are marked inactive and unsynchronised. It is refused while the
        /// vehicle still has active credentials, and stops early if either row is missing.
        /// </summary>
        private void BtExcluir_Click(object sender, RoutedEventArgs e)
        {
            if (morador == null)
                return;
            if (MessageBoxPersonalizada.Show(this, string.Format("Apagar veículo \"{0}\"?", cbModelo.Text), "Atenção", "warning", "YesNo") == MessageBoxResult.Yes)
            {
                using (var db = new DB.IntegradorDbContext())
                {
                    if (db.Dispositivo.Any(x => x.morador_id_local == morador.id_local && x.ativo))
                    {
                        MessageBoxPersonalizada.Show(this, "Esse veículo possui credenciais cadastradas. \nPara confirmar a exclusão, remova as credenciais", "Atenção", "warning", "OK");
                        return;
                    }

                    var moradorDb = db.Morador.FirstOrDefault(x => x.id_local == this.morador.id_local);
                    if (moradorDb == null)
                        return;
                    moradorDb.ativo = false;
                    moradorDb.pessoa_exclusao = GlobalVariables.PessoaLogada?.pessoa;
                    moradorDb.dt_update = DateTime.Now;
                    moradorDb.sincronizado = false;
                    var veiculo = db.Veiculo.FirstOrDefault(x => x.id_local == this.morador.veiculo_id_local);
                    if (veiculo == null)
                        return;
                    veiculo.ativo = false;
                    veiculo.dt_update = DateTime.Now;
                    veiculo.sincronizado = false;
                    db.SaveChanges();

                    // null tells listeners the vehicle was deleted rather than saved.
                    MoradorCadastrado?.Invoke(null);
                    this.Close();
                }
            }
        }

        /// <summary>
        /// The enlarged image is looked up in the gallery by the Morador's id_local.
        /// </summary>
        private void AumentaFoto_Click(object sender, RoutedEventArgs e)
        {
            using (var db = new DB.IntegradorDbContext())
            {
                fotoGrande = new FotoGrande(DB.Repository.GaleriaRepository.GetImagePath(morador.id_local, null, null, false));
            }
            fotoGrande.Owner = this;
            fotoGrande.ShowDialog();
        }

        /// <summary>
        /// Switching type reloads the brands for it and restores the plate label and mask.
        /// </summary>
        private void RadioBtAutomovel_click(object sender, RoutedEventArgs e)
        {
            CarregarMarcas(GetTipo());
            tbPlaca.Text = "Placa *";
            maskTbPlaca.Mask = "LLL-0&00";
        }

        private void RadioBtMotocicleta_click(object sender, RoutedEventArgs e)
        {
            CarregarMarcas(GetTipo());
            tbPlaca.Text = "Placa *";
            maskTbPlaca.Mask = "LLL-0&00";
        }

        /// <summary>
        /// A bicycle has a serial number instead of a plate, so the mask is cleared.
        /// </summary>
        private void RadioBtBicicleta_click(object sender, RoutedEventArgs e)
        {
            CarregarMarcas(GetTipo());
            tbPlaca.Text = "Número de série";
            maskTbPlaca.Mask = "";
        }

        /// <summary>
        /// Delegates cursor placement in the plate field to the shared helper, passing the field
        /// type "placa".
        /// </summary>
        private void MtbPlaca_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            Integrador.Utility.Util.posicionarCursor(ref maskTbPlaca, ref e, "placa");
        }

        /// <summary>
        /// Reloads the blocks for the chosen condominium with no block preselected.
        /// </summary>
        private void cbCondominio_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Utility.Combo.CarregarBlocos(ref cbBloco, Utility.Combo.GetNewSelectedValue(e.AddedItems));
        }

        /// <summary>
        /// One row of a device listing: identifiers, type, last access and who deleted it and when.
        /// </summary>
        private class DispositivoRow
        {
            public int Id_local { get; set; }

            public string Serial { get; set; }

            public string Numero { get; set; }

            public Enumeration.TipoDispositivo Tipo { get; set; }

            /// <summary>
            /// Biometric and card types get Portuguese display names; other types use the enum
            /// name.
            /// </summary>
            public string TipoNome
            {
                get
                {
                    if (Tipo == Enumeration.TipoDispositivo.BIOMETRIA)
                        return "BIOMETRIA";
                    if (Tipo == Enumeration.TipoDispositivo.CARTAO)
                        return "CARTÃO";
                    return Tipo.ToString();
                }
                private set
                {
                    TipoNome = value;
                }
            }

            public string Identificador { get; set; }

            public DateTime? UltimoAcesso { get; set; }

            public string PessoaExcluiu { get; set; }

            public DateTime? DataExclusao { get; set; }
        }
    }
}
