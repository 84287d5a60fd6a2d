/*
 * Opens a window that fires one receptor output, either for a person picked in a search control
 * (narrowed by block and unit combos) or for no one. The constructor reads the output's module
 * name and connection status from the database and binds the window to itself. The search control
 * hands the picked item to GetRetornoControleBusca, which stores it in itemBusca and shows its
 * photo. BtAcionarSaida_Click looks up that person's active device, fires the output on a
 * background task, and closes the window without waiting for the task.
 */
using Integrador.Utility;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using MiveMex.Support;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MiveMex.Model;
using MiveMex.DB.Repository;
using Integrador.Connectivity.SignalR.Client;
using System.Linq;
using Integrador.Controller;
using Combo = Integrador.Utility.Combo;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;

namespace Integrador
{
    /// <summary>
    /// Lógica interna para BotoeiraJanela.xaml
    /// </summary>
    public partial class BotoeiraJanela : Window
    {
        /// <summary>
        /// Green and red hex colours that SetStatusModulo assigns to corModulo for connected and
        /// disconnected modules.
        /// </summary>
        private const string COR_SUCESSO = "#25B04C";
        private const string COR_ERRO = "#fc6868";
        public int receptorSaidaId { get; set; }
        public string nomeModulo { get; set; }
        public string iconeModulo { get; set; } = "sensor_door";
        public string statusModulo { get; set; } = "offline";
        /// <summary>
        /// Starts with the same value as COR_ERRO, matching the "offline" default, until the
        /// constructor calls SetStatusModulo.
        /// </summary>
        public string corModulo { get; set; } = "#fc6868";

        /// <summary>
        /// Set only by GetRetornoControleBusca; while null, the output is fired with no device and
        /// null person ids.
        /// </summary>
        public ControleBusca.ItenBusca itemBusca { get; private set; }

        public BotoeiraJanela(int receptorSaidaId)
        {
            InitializeComponent();

            this.receptorSaidaId = receptorSaidaId;

            using (var _context = new IntegradorDbContext())
            {
                // The id must match a row whose receptor and modulo can be reached, because the
                // next lines read through them without null checks.
                var cameraReceptorSaida = _context.ReceptorSaida.Where(x => x.receptor_saida == receptorSaidaId).FirstOrDefault();

                nomeModulo = cameraReceptorSaida.receptor.modulo.nome.PrimeiraEmMaiusculo();

                // A null status becomes 0 here and is then compared with CONECTADO like any other
                // value.
                SetStatusModulo(cameraReceptorSaida.receptor.modulo.status.GetValueOrDefault());

            }

            //Carrega combo Blocos
            Combo.CarregarBlocos(ref cbBloco, GlobalVariables.ID_CONDOMINIO);

            tbPesquisa.Focus();

            // The binding source is this window, and the name and status properties are already
            // set above when it is attached.
            this.DataContext = this;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Preview events tunnel from the window down, so Escape closes the window even while
            // the search box has focus.
            if (e.Key == Key.Escape)
            {
                Close();
            }
            base.OnPreviewKeyDown(e);
        }

        /// <summary>
        /// The empty body means the base class's mouse-down handling never runs for this window.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// Callback for the search control; a null item clears the selection, hides the photo area
        /// and resets the photo to the default picture.
        /// </summary>
        public void GetRetornoControleBusca(ControleBusca.ItenBusca itemSelecionado)
        {
            itemBusca = itemSelecionado;

            if (itemSelecionado == null)
            {
                gridImg.Visibility = Visibility.Collapsed;
                imFoto.ImageSource = new BitmapImage(new Uri(GlobalVariables.FOTO_PADRAO_MORADOR));
            }
            else
            {
                gridImg.Visibility = Visibility.Visible;

                // The three local ids of the picked person are passed through; a null path means
                // no stored picture, so the default photo is used instead.
                var picturePath = GaleriaRepository.GetImagePath(itemSelecionado.MoradorIdLocal, itemSelecionado.VisitanteIdLocal, itemSelecionado.AutorizacaoIdLocal, false);
                if (picturePath != null)
                {
                    imFoto.ImageSource = new BitmapImage(new Uri(picturePath));
                }
                else
                    imFoto.ImageSource = new BitmapImage(new Uri(GlobalVariables.FOTO_PADRAO_MORADOR));
            }
        }

        private void BtAcionarSaida_Click(object sender, RoutedEventArgs e)
        {
            using (var uow = new IntegradorDbContext())
            {
                // Matches only an active, non-pre-registered device with the same resident,
                // visitor and authorization ids and a tipo_id other than 8; with no person picked,
                // dispAcionamento stays null.
                var dispAcionamento = itemBusca == null ? null : uow.Dispositivo.Where(
                x => x.ativo
                && x.morador_id_local == itemBusca.MoradorIdLocal
                && x.visitante_id_local == itemBusca.VisitanteIdLocal
                && x.autorizacao_acesso_id_local == itemBusca.AutorizacaoIdLocal
                && !x.pre_cadastrado
                && x.tipo_id != 8)
                .FirstOrDefault();

                // The task is not awaited. FirstOrDefault has already loaded the device, so
                // disposing the context when the using block ends does not affect the id_local
                // read inside the task.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // When true, the output is fired directly through AcionamentoController;
                        // otherwise the request is logged and sent through the hub client.
                        if (GlobalVariables.Conectar_equipamentos)
                        {
                            AcionamentoController.AcionarSaida(receptorSaidaId, dispAcionamento?.id_local, true, null, itemBusca?.MoradorIdLocal,
                                        itemBusca?.VisitanteIdLocal, itemBusca?.AutorizacaoIdLocal, GlobalVariables.PessoaLogada.id_local);
                        }
                        else
                        {
                            LogManager.Add(ModuloTipo.Integrador, Util.GetIPMachine(), LogTipo.Debug, $"Acionamento de botoeira feito por: {GlobalVariables.PessoaLogada.nome}");

                            HubClientController.AcionarBotaoVirtual(receptorSaidaId, dispAcionamento?.id_local, true, null, itemBusca?.MoradorIdLocal,
                                        itemBusca?.VisitanteIdLocal, itemBusca?.AutorizacaoIdLocal, GlobalVariables.PessoaLogada.id_local);

                            // The task runs off the UI thread, so the main window must be reached
                            // through the dispatcher.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                GlobalVariables.MainWindow.GerenciarVisibilidadeBotoeira(true);
                            });
                        }


                        
                    }
                    catch (Exception ex)
                    {
                        // Errors are only logged; by then the dialog has already closed with a
                        // true result, so the operator sees no failure.
                        LogManager.Add(null, LogTipo.ErroTratado, "Erro ao acionar botoeira - Exceção: " + ex.Message + "----- " + ex.StackTrace);
                    }
                });
                
            }

            // ShowDialog returns true as soon as the task is started, whatever its outcome.
            this.DialogResult = true;
            this.Close();
        }

        #region Eventos dos botões

        private void CloseButton_click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void CbBloco_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //Obter o index(posição) do combo e tratar de acordo com a posição
            if (cbBloco.SelectedIndex != -1)
            {
                //Caso o index seja igual a 0 (primeira posição) - Filtrar por todos os blocos então devemos desativar o combobox
                if (cbBloco.SelectedIndex == 0)
                {
                    // Index 0 is "all blocks": the unit combo is disabled and restyled, and the
                    // search's unit filter is cleared.
                    cbUnidade.IsEnabled = false;
                    cbUnidade.Style = (Style)FindResource("cbStyleDesabilitado");
                    tbPesquisa.SetBuscaPorUnidade(null);
                }
                else
                {
                    // A specific block re-enables the unit combo; its units are reloaded for this
                    // block right after the if.
                    cbUnidade.IsEnabled = true;
                    cbUnidade.Style = (Style)FindResource("cbStyle");
                }
            }

            //Carrega combo Unidades
            Combo.CarregarUnidades((e.AddedItems[0] as ComboValues).id, ref cbUnidade);
        }

        private void CbUnidade_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //Obter o index(posição) do combo e tratar de acordo com a posição
            if (cbUnidade.SelectedIndex != -1)
            {
                //Caso o index seja igual a 0 (primeira posição) - Filtrar por todas as unidades
                if (cbUnidade.SelectedIndex == 0)
                {
                    // Index 0 is "all units", so the unit filter is cleared and the specific-unit
                    // branch is skipped.
                    tbPesquisa.SetBuscaPorUnidade(null);
                    return;
                }

                // The id comes from the newly selected ComboValues item and narrows the search to
                // that unit.
                int unidadeId = (e.AddedItems[0] as ComboValues).id;

                tbPesquisa.SetBuscaPorUnidade(unidadeId);
            }
        }

        #endregion


        /// <summary>
        /// Devolver uma string contendo um icone que sera utilizado no avatar de validacao.
        /// </summary>
        /// <param name="recTipo">Tipo do receptor</param>
        /// <param name="moduloTipo">Tipo do módulo.</param>
        /// <param name="modeloTipo">Tipo do modelo.</param>
        /// <returns>Nome do icone</returns>
        string getBotaoIcone(string recTipo, int? moduloTipo, int? modeloTipo)
        {
            // Example: a turnstile (Catraca) whose model is XpandFace returns "face"; an unknown
            // module or model keeps "sensor_door".
            string icone = "sensor_door"; // icone padrao.

            // Without a module type, none of the branches can match, so the default icon is
            // returned.
            if (moduloTipo == null) return icone;
            
            // Catraca
            if (moduloTipo == (int)ModuloTipo.Catraca)
            {
                // For turnstiles, the icon depends on the model, not on recTipo, and the method
                // returns inside this block.
                if(modeloTipo == null) return icone;
                if (modeloTipo == (int)CatracaModelo.XpandBio || (int)modeloTipo == (int)CatracaModelo.XpandBioXS || modeloTipo == (int)CatracaModelo.XpandHibridoAlpha ||
                    modeloTipo == (int)CatracaModelo.XpandHibrido || modeloTipo == (int)CatracaModelo.Xpand) return "fingerprint";
                if (modeloTipo == (int)CatracaModelo.XpandFace || modeloTipo == (int)CatracaModelo.XpandBiofaceQS) return "face";
                if (modeloTipo == (int)CatracaModelo.XpandMf) return "wifi_protected_setup";
                if (modeloTipo == (int)CatracaModelo.XpandPlus) return "sensor_door";
                if (modeloTipo == (int)CatracaModelo.XpandPlacas) return "directions_car";
                return icone;
            }
            // For perimeter readers, the receptor type code chooses the icon; a code not listed
            // keeps the default.
            if (moduloTipo == (int)ModuloTipo.LeitoraPerimetral)
            {
                if (recTipo == "BIO") icone = "fingerprint";

                else if (recTipo == "FC") icone = "face";

                else if (recTipo == "STR") icone = "sensor_door";

                else if (recTipo == "CTW") icone = "credit_card";

                else if (recTipo == "TX") icone = "settings_remote";

                else if (recTipo == "QR") icone = "qr_code";

                else if (recTipo == "TP" || recTipo == "TA") icone = "directions_car";

                else if (recTipo == "CAM") icone = "videocam";

                else if (recTipo == "99") icone = "sensor_door";

                else if (recTipo == "XX") icone = "sensor_door";
            }
            // Stand vapt
            else if (moduloTipo == (int)ModuloTipo.StandVapt || moduloTipo == (int)ModuloTipo.VaptTotem ||
                     moduloTipo == (int)ModuloTipo.StandRodoviarioApp)
            {
                icone = "fingerprint";
            }
            // Relés simples e gateway
            else if (moduloTipo == (int)ModuloTipo.ReleSimples || moduloTipo == (int)ModuloTipo.Led ||
                moduloTipo == (int)LedFunctionTipo.BotoeiraVia || moduloTipo == (int)LedFunctionTipo.BotoeiraViaCategoriaTipo ||
                moduloTipo == (int)ModuloTipo.Gateway || moduloTipo == (int)ModuloTipo.ReleExterno)
            {
                icone = "sensor_door";
            }
            // Facial
            else if (moduloTipo == (int)ModuloTipo.FacialBase || moduloTipo == (int)ModuloTipo.IndoorCommander)
            {
                icone = "face";
            }
            // Camera
            else if (moduloTipo == (int)ModuloTipo.CameraIP || moduloTipo == (int)ModuloTipo.Dvr)
            {
                icone = "videocam";
            }


            // Module types not matched by any branch above fall through to the default icon.
            return icone;
        }

        private void SetStatusModulo(int status)
        {
            // Any status other than CONECTADO, including 0 from a null status, is shown as
            // "Desconectado" in the error colour.
            if (status == (int)MiveMex.Enumeration.ModuloStatus.CONECTADO)
            {
                statusModulo = "Conectado".PrimeiraEmMaiusculo();
                corModulo = COR_SUCESSO;
            }
            else
            {
                statusModulo = "Desconectado".PrimeiraEmMaiusculo();
                corModulo = COR_ERRO;
            }
        }
    }
}
