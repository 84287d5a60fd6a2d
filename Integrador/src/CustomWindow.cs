/*
 * Two WPF windows live here. FotoGrande shows one image, loaded from the string it is given, with
 * a close button. NovaBioJanela hosts the biometric capture control ucCadastroBio, and
 * BtSalvar_Click checks its captures in a fixed order: presence per manufacturer, then quality,
 * then whether the two captures match. Only when every check passes does it tell the owning
 * NovoVisitante's credential control that the biometry was captured and close. Closing the window,
 * by any route, stops capture and closes the readers through Window_Closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Integrador
{
    public partial class FotoGrande : Window
    {
        public FotoGrande(string foto)
        {
            InitializeComponent();

            // new Uri needs an absolute path or URI here; a relative string throws
            // UriFormatException before the window is shown.
            this.fotoGrande.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(foto));

            this.CloseButton.Click += (s, e) => { this.Close(); };

        }
    }
    public partial class NovaBioJanela : Window
    {
     
        public NovaBioJanela()
        {
            InitializeComponent();

            this.CloseButton.Click += (s, e) => { this.Close(); };

        }

        private void BtSalvar_Click(object sender, RoutedEventArgs e)
        {
            // GUARITA_VIRTUAL and CONTROLID need both captures, INTELBRAS needs a non-blank base64
            // finger, and any other manufacturer passes this check.
            if (ucCadastroBio.BiometriaFabricante == MiveMex.Enumeration.EquipamentoFabricante.GUARITA_VIRTUAL && (ucCadastroBio.biometria1 == null || ucCadastroBio.biometria2 == null)
                || ucCadastroBio.BiometriaFabricante == MiveMex.Enumeration.EquipamentoFabricante.CONTROLID && (ucCadastroBio.biometria1 == null || ucCadastroBio.biometria2 == null)
                || ucCadastroBio.BiometriaFabricante == MiveMex.Enumeration.EquipamentoFabricante.INTELBRAS && string.IsNullOrWhiteSpace(ucCadastroBio.intelbrassCM351.fingerBase64))
            {
                MessageBoxPersonalizada.Show(this, "Informe as digitais.", "Erro", "error");
                return;
            }

            // Because && binds tighter than ||, this runs for every GUARITA_VIRTUAL capture but
            // for CONTROLID only when the selected device is not MODULO. A null device also
            // counts, since ?. yields null. INTELBRAS goes straight to saving.
            if (ucCadastroBio.BiometriaFabricante == MiveMex.Enumeration.EquipamentoFabricante.GUARITA_VIRTUAL || ucCadastroBio.BiometriaFabricante == MiveMex.Enumeration.EquipamentoFabricante.CONTROLID && (ucCadastroBio.BiometriaLeituraDeviceSelecionado?.tipo != NovaBiometria.BiometriaLeituraDeviceTipo.MODULO))
            {
                if ((ucCadastroBio.BiometriaFabricante == MiveMex.Enumeration.EquipamentoFabricante.GUARITA_VIRTUAL || ucCadastroBio.BiometriaFabricante == MiveMex.Enumeration.EquipamentoFabricante.CONTROLID))
                {
                    // A missing Qualidade counts as 0, so it fails whenever the minimum is above
                    // zero.
                    if ((ucCadastroBio.biometria1 != null && (ucCadastroBio.biometria1.Qualidade.GetValueOrDefault() < ucCadastroBio.BIOMETRIA_QUALIDADE_MINIMA))
                        || (ucCadastroBio.biometria2 != null && (ucCadastroBio.biometria2.Qualidade.GetValueOrDefault() < ucCadastroBio.BIOMETRIA_QUALIDADE_MINIMA)))
                    {
                        MessageBoxPersonalizada.Show(this, "Qualidade da digital muito baixa, favor informar digital com qualidade mínima de " + ucCadastroBio.BIOMETRIA_QUALIDADE_MINIMA + ".", "Erro", "error");
                        return;
                    }
                }

                using (MiveMex.DB.IntegradorDbContext _dbcontextLocal = new MiveMex.DB.IntegradorDbContext())
                {
                    if (ucCadastroBio.biometria1 != null && ucCadastroBio.biometria2 != null)
                    {
                        // These casts give null for captures that are not BiometriaControlId; only
                        // the CONTROLID branch reads their Template.
                        var template1 = ucCadastroBio.biometria1 as MiveMex.Model.BiometriaControlId;
                        var template2 = ucCadastroBio.biometria2 as MiveMex.Model.BiometriaControlId;

                        // GUARITA_VIRTUAL compares the raw bytes locally. CONTROLID matches
                        // locally through idbio only when equipment is offline or not connected
                        // and no active online-validating ControlID controller module exists for
                        // this condominium; there the call must return SUCCESS with a score of at
                        // least 10000, so 9999 fails. Otherwise the FenlazaIDKit or hub score must
                        // reach 150.
                        if (ucCadastroBio.BiometriaFabricante == MiveMex.Enumeration.EquipamentoFabricante.GUARITA_VIRTUAL && (!ucCadastroBio.biometriaController.CompararDigitais(ucCadastroBio.biometria1.DigitalBytes, ucCadastroBio.biometria2.DigitalBytes))
                            || ucCadastroBio.BiometriaFabricante == MiveMex.Enumeration.EquipamentoFabricante.CONTROLID
                                && ((!GlobalVariables.Conectar_equipamentos || !GlobalVariables.ControlIdBiometriaOnline())
                                    && !_dbcontextLocal.Modulo.Where(x => x.ativo == true && x.condominio_id == GlobalVariables.ID_CONDOMINIO && x.modulo_tipo_id == (int)MiveMex.Enumeration.ModuloTipo.CONTROLADORA_CONTROLID && x.validacao_online == true).Any()
                                    ? ucCadastroBio.idbio.MatchTemplates(Convert.ToBase64String(template1.Template), Convert.ToBase64String(template2.Template), out int m) != ControliD.RetCode.SUCCESS || m < 10000
                                    : (GlobalVariables.Conectar_equipamentos ? MiveMex.Controller.FenlazaIDKitController.MatchTemplates(template1.Template, template2.Template) : Connectivity.SignalR.Client.HubClientController.MatchTemplates(template1.Template, template2.Template, "")) < 150))
                        {
                            MessageBoxPersonalizada.Show(this, "Digitais incompatíveis, tente novamente.", "Erro", "error");
                            // Capture restarts and the window stays open so the user can retry.
                            ucCadastroBio.IniciarCapturaDigitais();
                            return;
                        }
                    }
                }
            }

            ((NovoVisitante)this.Owner).credencialControl.BiometriaCapturada();

            this.Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
         
        }

        /// <summary>
        /// Order matters: allow closing, cancel capture, then a 200 ms pause that blocks the UI
        /// thread before the readers are closed.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ucCadastroBio.CanClose();
            ucCadastroBio.CancelarCaptura();
            System.Threading.Thread.Sleep(200);
            ucCadastroBio.FecharLeitoresBiometria();
        }
    }
}
