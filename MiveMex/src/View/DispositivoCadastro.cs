/*
 * Registers one credential for a resident or vehicle. It loads the groups and residents, lets
 * dcDispositivo choose the device type and serial, and for the BIOMETRIA type captures
 * fingerprints with the reader family of the chosen group's equipment manufacturer. Choosing a
 * group sets biometriaFabricante, and the hardware set-up, layout and reader list all branch on
 * that value. Capture then follows one of four paths: a BackgroundWorker loop for Linear and the
 * local iDBio reader, a remote terminal capture (Control iD, or Hikvision through a task), a
 * background thread for Intelbras, or a blocking SDK enrollment for Virdi. btSalvar_Click writes
 * biometria1 and the dcDispositivo values into a Dispositivo row flagged unsynchronized. While the
 * form is open it listens to the turnstile and gate controllers' unregistered-device events to
 * prefill the serial.
 */
using ControliD;
using MiveMex.Controller;
using MiveMex.Controller.ControlId;
using MiveMex.Controller.Virdi;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Model;
using MiveMex.Model.Modulo;
using MiveMex.Properties;
using MiveMex.Support;
using MiveMexLibrary;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Threading.Tasks;
using System.Data.SqlClient;
using MessagingToolkit.QRCode.Codec;
using MiveMex.Controller.Hikvision;
using Dispositivo = MiveMex.DB.Model.Dispositivo;
using CatracaController = Integrador.Controller.CatracaController;
using GuaritaController = Integrador.Controller.Nice.GuaritaController;
using HubClientController = Integrador.Connectivity.SignalR.Client.HubClientController;

namespace MiveMex.View
{
    public partial class DispositivoCadastro : Form
    {
        /// <summary>
        /// Resident or vehicle row passed by the caller. When set, it comes first as the owner on
        /// save and supplies the QR code display serial and the history folder path for
        /// SalvarArquivos.
        /// </summary>
        UnidadeMoradorDetalhe.MoradorVeiculoRow moradorSelecionado;
        /// <summary>
        /// Row being edited, or null for a new device. Saving replaces it with the stored row. For
        /// Virdi, ConfigurarFormBiometrias may fill it with the resident's existing biometric row,
        /// which turns the next save into an update.
        /// </summary>
        Dispositivo dispositivo;

        /// <summary>
        /// Data source of dgvBiometrias, one item per stored fingerprint slot.
        /// dgvBiometrias_CellClick reads it by the grid row index, so it must be the list currently
        /// bound to the grid.
        /// </summary>
        List<BiometriaItem> listaBiometrias;
        /// <summary>
        /// Grid row for one stored print. Numero is 1 or 2 and maps to fingerprint1 or
        /// fingerprint2. Qualidade is the stored quality as text, and a missing quality shows as 0.
        /// </summary>
        private class BiometriaItem
        {
            public int Numero { get; set; }
            public string NumeroNome { get; set; }
            public string Qualidade { get; set; }
        }        

        /// <summary>
        /// Equipment manufacturer of the selected group, or of the edited device's group. It stays
        /// null until one of those is known, and most layout and capture branches test it.
        /// </summary>
        Enumeration.EquipamentoFabricante? biometriaFabricante = null;
        /// <summary>
        /// Created on the first Intelbras capture, bound to both picture boxes, and disconnected in
        /// DispositivoCadastro_FormClosed.
        /// </summary>
        Controller.Intelbras.IntelbrasCM351Controller intelbrassCM351;

        /// <summary>
        /// Thread that runs the Intelbras DoCapture loop. It is marked background so an unfinished
        /// capture does not keep the process alive.
        /// </summary>
        Thread captureThread;

        /// <summary>
        /// Created in ConfigurarBiometria for the VIRDI manufacturer, together with the UCBioBSP
        /// COM object and the interfaces taken from it below.
        /// </summary>
        VirdiFOH02SCController VirdiFOH02S;
        public UCBioBSPCOMLib.UCBioBSP ucBioBSP;
        public UCBioBSPCOMLib.IFPData fpData;
        public UCBioBSPCOMLib.IDevice device;
        public UCBioBSPCOMLib.IExtraction extraction;
        public UCBioBSPCOMLib.IFastSearch fastSearch;
        public UCBioBSPCOMLib.IMatching matching;

        /// <summary>
        /// Virdi enrolled template as text. It is seeded with fingerprint1 of the existing row as
        /// Base64 and passed to Enroll, and replaced with extraction.TextFIR when the error code is
        /// 0.
        /// </summary>
        public string szTextEnrolledFIR;
        public byte[] binaryEnrolledFIR;

        /// <summary>
        /// List parallel to the cbDispositivos items for Control iD and Hikvision: the combo index
        /// selects the element, so both are refilled together in CarregarBiometriaLeituraDevices.
        /// </summary>
        private List<BiometriaLeituraDevice> listBiometriaLeituraDevice;
        /// <summary>
        /// MODULO is a terminal registered as a Modulo row and captured remotely. ID_BIO is the
        /// locally attached iDBio reader.
        /// </summary>
        private enum BiometriaLeituraDeviceTipo { MODULO = 1, ID_BIO }
        private class BiometriaLeituraDevice
        {
            public string nome { get; set; }
            public BiometriaLeituraDeviceTipo tipo { get; set; }
            /// <summary>
            /// Modulo key compared with the ModuloId of the active controllers. It is left at 0 for
            /// the iDBio entry.
            /// </summary>
            public int moduloId { get; set; }
        }

        /// <summary>
        /// Set by ConfigurarBiometria from the result of CIDBio.Init, and it decides whether the
        /// iDBio entry is offered in cbDispositivos.
        /// </summary>
        bool iDBioConectado = false;


        /// <summary>
        /// Raised with the saved Dispositivo just before the form closes after a successful save.
        /// </summary>
        public event Integrador.DispositivoCadastrado DispositivoCadastrado;


        /// <summary>
        /// Local Control iD reader. The constructor sets its precision parameter, and FormClosing
        /// and the worker's catch block cancel any pending capture on it.
        /// </summary>
        CIDBio idbio = new CIDBio();
        /// <summary>
        /// Token of the pending remote capture, drawn from 0 to 99999. FinalizarCapturaBiometria
        /// accepts only a result whose user_id equals it, and resets it to 0 once it accepts one.
        /// </summary>
        long idCapturaBiometria = 0;
        /// <summary>
        /// One-shot 30 second timeout for remote capture, started after the request is sent. It is
        /// a System.Timers.Timer, so Elapsed runs on a thread-pool thread, not the UI thread.
        /// </summary>
        System.Timers.Timer timerCapturaRemota = new System.Timers.Timer { Interval = CAPTURA_REMOTA_TIMEOUT };
        private const int CAPTURA_REMOTA_TIMEOUT = 30000;

        /// <summary>
        /// Linear reader connection. It is non-null only after ConectarDispositivo succeeds, and
        /// FormClosing disconnects it.
        /// </summary>
        private BiometriaController biometriaController;

        /// <summary>
        /// cbDispositivos index of the connected Linear reader, or null when none is connected.
        /// cbDispositivos_SelectedIndexChanged compares against it to avoid reconnecting the same
        /// reader.
        /// </summary>
        short? dispositivoConectado;
        /// <summary>
        /// Minimum quality of 50: the capture loops retry until a print reaches it, and it is the
        /// AcceptedValue of both progress bars.
        /// </summary>
        readonly int BIOMETRIA_QUALIDADE_MINIMA = 50;

        /// <summary>
        /// Captured prints. btSalvar_Click stores only biometria1, and LimparCapturaDigitais clears
        /// both.
        /// </summary>
        IBiometria biometria1;
        IBiometria biometria2;
        string moradorIdentificador;

        /// <summary>
        /// Builds only the UI: no groups, readers or controller subscriptions are set up, so
        /// biometriaFabricante stays null and only the layout is adjusted.
        /// </summary>
        public DispositivoCadastro()
        {
            InitializeComponent();
            AtualizarSelecaoTipoDispositivo();
            InicializarInfoProgressBar();
        }

        /// <summary>
        /// The order matters. Groups are loaded before CarregarDadosDispositivo sets
        /// cbGrupo.SelectedValue, so the value finds its entry and cbGrupo_SelectedIndexChanged can
        /// read the manufacturer. The type combo is loaded before a type is assigned.
        /// </summary>
        public DispositivoCadastro(UnidadeMoradorDetalhe.MoradorVeiculoRow moradorSelecionado, Dispositivo dispositivo = null)
        {
            this.moradorSelecionado = moradorSelecionado;
            this.dispositivo = dispositivo;
            InitializeComponent();

            // Sets the capture precision parameter of the iDBio reader before any capture can run.
            idbio.SetParameter(ConfigParam.CFG_CAPTURE_PRECISION_TYPE, "ICS");
            dcDispositivo.CarregarComboTipoDispositivos();
            CarregarDadosSelecao();
            CarregarGrupos();
            // Fills cbDispositivos with the reader names from BiometriaController. Selecting index
            // 0 here does not connect, because biometriaFabricante is still null at this point.
            ProcurarDispositivosLeituraBiometria();

            if (dispositivo != null)
            {
                // Selecting the stored group here fires cbGrupo_SelectedIndexChanged, which
                // initialises the hardware for that group's manufacturer.
                CarregarDadosDispositivo();
            }

            // Runs after the stored data is loaded, so the gbBiometria enablement, height and
            // biometrics grid match the loaded type.
            AtualizarSelecaoTipoDispositivo();

            // Subscribes to every global controller's unregistered-device event.
            // RemoverEventoNaoCadastrado undoes this under the same conditions on closing;
            // otherwise the controllers would keep delegates pointing at this form.
            if (GlobalVariables.listCatracaController != null)
            {
                foreach (CatracaController cat in GlobalVariables.listCatracaController)
                {
                    cat.EventoDispositivoNaoCadastrado += CatracaController_EventoDispositivoNaoCadastrado;
                }
            }

            if (GlobalVariables.ModuloGuaritaAtivo() && GlobalVariables.listGuaritaController != null)
            {
                foreach (GuaritaController guar in GlobalVariables.listGuaritaController)
                {
                    guar.EventoDispositivoNaoCadastradoGuarita += GuaritaController_EventoDispositivoNaoCadastrado;
                }
            }

            InicializarInfoProgressBar();
            // Remote captures that get no answer are cancelled and reported by OnTimedEvent.
            timerCapturaRemota.Elapsed += OnTimedEvent;
        }

        /// <summary>
        /// Sets the quality threshold on both progress bars, so a bar shows whether a capture
        /// reached BIOMETRIA_QUALIDADE_MINIMA.
        /// </summary>
        private void InicializarInfoProgressBar()
        {
            prbDigital1.AcceptedValue = BIOMETRIA_QUALIDADE_MINIMA;
            prbDigital2.AcceptedValue = BIOMETRIA_QUALIDADE_MINIMA;
        }

        private delegate void CatracaController_EventoDispositivoNaoCadastrado_Delegate(EventoCatraca evento);
        /// <summary>
        /// Raised on the turnstile controller's thread. When needed it re-enters itself on
        /// dcDispositivo's UI thread through a blocking Invoke, then overwrites type, serial,
        /// display serial and counter with no further checks.
        /// </summary>
        private void CatracaController_EventoDispositivoNaoCadastrado(EventoCatraca evento)
        {
            if (dcDispositivo.InvokeRequired)
            {
                dcDispositivo.Invoke(new CatracaController_EventoDispositivoNaoCadastrado_Delegate(CatracaController_EventoDispositivoNaoCadastrado), evento);
            }
            else
            {
                dcDispositivo.TipoDispositivo = (Enumeration.TipoDispositivo)evento.TipoDispositivo;
                dcDispositivo.Serial = evento.Serial;
                dcDispositivo.SerialExibicao = evento.Serial;
                dcDispositivo.Contador = evento.Contador;
            }
        }

        private delegate void GuaritaController_EventoDispositivoNaoCadastrado_Delegate(Enumeration.TipoDispositivo tipoDispositivo, string serial, string contador);
        /// <summary>
        /// Gate variant of the prefill. It fills dcDispositivo only when no serial is shown yet,
        /// the type is not BIOMETRIA, the reported type is one of the five listed, and no active
        /// row has the same type and serial. For example, a CARTAO already stored with that serial
        /// is ignored.
        /// </summary>
        private void GuaritaController_EventoDispositivoNaoCadastrado(Enumeration.TipoDispositivo tipoDispositivo, string serial, string contador)
        {
            if (dcDispositivo.InvokeRequired)
            {
                dcDispositivo.Invoke(new GuaritaController_EventoDispositivoNaoCadastrado_Delegate(GuaritaController_EventoDispositivoNaoCadastrado), tipoDispositivo, serial, contador);
            }
            else
            {
                if (!string.IsNullOrWhiteSpace(dcDispositivo.SerialExibicao) || dcDispositivo.TipoDispositivo == Enumeration.TipoDispositivo.BIOMETRIA)
                {
                    //Se já existe serial ou o dispositivo é biometria, não faz nada.
                    return;
                }

                using (IntegradorDbContext db = new IntegradorDbContext())
                {
                    var tiposDispositivosValidos = new Enumeration.TipoDispositivo[]
                    {
                        Enumeration.TipoDispositivo.CONTROLE_TX,
                        Enumeration.TipoDispositivo.TAG_ATIVO,
                        Enumeration.TipoDispositivo.CARTAO,
                        Enumeration.TipoDispositivo.CARTAO_VISITANTE,
                        Enumeration.TipoDispositivo.TAG_PASSIVO
                    };

                    if (!tiposDispositivosValidos.Contains(tipoDispositivo))
                    {
                        //Se o dispositivo cadastrado não é um controle tx ou tag, não faz nada
                        return;
                    }

                    if (db.Dispositivo.Where(x => x.ativo && x.tipo_id == (byte)tipoDispositivo && x.serial == serial).Any())
                    {
                        //Se o dispositivo cadastrado já existe com o tipo controle ou tag, não faz nada.
                        return;
                    }

                    dcDispositivo.TipoDispositivo = tipoDispositivo;
                    dcDispositivo.Serial = serial;
                    dcDispositivo.SerialExibicao = serial;
                    dcDispositivo.Contador = contador;
                }
            }
        }

        /// <summary>
        /// Copies the stored row into the controls. Setting cbGrupo.SelectedValue fires the group
        /// handler, which sets biometriaFabricante before the branch below reads it again from the
        /// database.
        /// </summary>
        private void CarregarDadosDispositivo()
        {
            if (dispositivo.grupo_id.HasValue)
            {
                cbGrupo.SelectedValue = dispositivo.grupo_id;

            }

            dcDispositivo.TipoDispositivo = (Enumeration.TipoDispositivo)dispositivo.tipo_id;

            // Only types other than BIOMETRIA and CARTAO_VISITANTE carry a counter. Those two
            // types get an empty counter.
            if (dispositivo.tipo_id != (byte)Enumeration.TipoDispositivo.BIOMETRIA && dispositivo.tipo_id != (byte)Enumeration.TipoDispositivo.CARTAO_VISITANTE)
            {
                dcDispositivo.Contador = dispositivo.contador;
            }
            else
            {
                dcDispositivo.Contador = "";
                using (IntegradorDbContext db = new IntegradorDbContext())
                {
                    // Reads the manufacturer through the group of the stored row. FirstOrDefault
                    // returns null when no row matches, and the value is cast to the nullable
                    // enum.
                    biometriaFabricante = (Enumeration.EquipamentoFabricante?)(from z in db.Dispositivo where z.id_local == dispositivo.id_local select z.grupo.equipamento_fabricante).FirstOrDefault();
                    // For Virdi, and unless ID_CONDOMINIO equals the value tested here, the
                    // existing fingerprint1 is turned into FIR text so the next Enroll starts from
                    // it.
                    if (GlobalVariables.ID_CONDOMINIO != 1516 && biometriaFabricante == Enumeration.EquipamentoFabricante.VIRDI)
                    {
                        if (dispositivo.fingerprint1 != null)
                        {
                            szTextEnrolledFIR = Convert.ToBase64String(dispositivo.fingerprint1);
                        }
                    }
                }
            }

            // QR_CODE rows do not copy their serial. When a resident row is given, the type-change
            // handler derives the display serial from the resident's id.
            if (dispositivo.tipo_id != (byte)Enumeration.TipoDispositivo.QR_CODE)
            {
                dcDispositivo.Serial = dispositivo.serial;
                // The display serial falls back to the raw serial when serial_exibicao is blank.
                dcDispositivo.SerialExibicao = !string.IsNullOrWhiteSpace(dispositivo.serial_exibicao) ? dispositivo.serial_exibicao : dispositivo.serial;
            }
            dcDispositivo.Edicao = true;
        }

        /// <summary>
        /// Adjusts the layout, then fills dgvBiometrias with the stored prints and preselects a
        /// finger slot in cbDigitalNum. It is called on every type update and after a deletion.
        /// </summary>
        private void CarregarBiometrias()
        {
            AjustarCampos();
            // A new device of a non-biometric type has no prints to list, so only the default slot
            // 1 is selected.
            if (dispositivo == null && dcDispositivo.TipoDispositivo != Enumeration.TipoDispositivo.BIOMETRIA)
            {
                cbDigitalNum.SelectedIndex = 0;
                return;
            }

            // For Control iD, Intelbras and Hikvision, AjustarCampos hides the grid.
            // fingerprint_id 1 or 2 only restores combo index 0 or 1.
            if (biometriaFabricante == Enumeration.EquipamentoFabricante.CONTROL_ID || biometriaFabricante == Enumeration.EquipamentoFabricante.INTELBRAS || biometriaFabricante == Enumeration.EquipamentoFabricante.HIKVISION)
            {
                if (dispositivo != null)
                {
                    if (dispositivo.fingerprint_id != null)
                    {
                        cbDigitalNum.SelectedIndex = (int)dispositivo.fingerprint_id - 1;
                    }
                }

                return;
            }

            // For the remaining manufacturers, the edited row is used, or else the resident's
            // active biometric row. When neither exists, the grid is hidden and slot 1 is
            // selected.
            Dispositivo dispositivoBiometria = dispositivo;
            if (dispositivoBiometria == null)
            {
                using (IntegradorDbContext db = new IntegradorDbContext())
                {
                    dispositivoBiometria = db.Dispositivo.FirstOrDefault(x => x.morador_id_local == moradorSelecionado.id_local && x.tipo_id == (byte)Enumeration.TipoDispositivo.BIOMETRIA && x.ativo);

                    if (dispositivoBiometria == null)
                    {
                        cbDigitalNum.SelectedIndex = 0;
                        dgvBiometrias.Visible = false;
                        return;
                    }
                }
            }

            // A fresh list is created on each call and rebound, so a deleted slot disappears from
            // the grid.
            listaBiometrias = new List<BiometriaItem>();

            if (dispositivoBiometria.fingerprint1 != null)
            {
                listaBiometrias.Add(new BiometriaItem() { Numero = 1, NumeroNome = "Digital 1", Qualidade = dispositivoBiometria.qualidade_fingerprint1.GetValueOrDefault().ToString() });
            }

            if (dispositivoBiometria.fingerprint2 != null)
            {
                listaBiometrias.Add(new BiometriaItem() { Numero = 2, NumeroNome = "Digital 2", Qualidade = dispositivoBiometria.qualidade_fingerprint2.GetValueOrDefault().ToString() });
            }

            dgvBiometrias.AutoGenerateColumns = false;

            // Columns are created only on the first binding. Later calls reuse them and only reset
            // names, headers and bound properties.
            if (dgvBiometrias.DataSource == null)
            {
                dgvBiometrias.ColumnCount = 2;
            }

            dgvBiometrias.Columns[0].Name = "numeroNome";
            dgvBiometrias.Columns[0].HeaderText = "Número";
            dgvBiometrias.Columns[0].DataPropertyName = "numeroNome";
            dgvBiometrias.Columns[0].AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;

            dgvBiometrias.Columns[1].Name = "qualidade";
            dgvBiometrias.Columns[1].HeaderText = "Qualidade";
            dgvBiometrias.Columns[1].DataPropertyName = "qualidade";

            DataGridViewButtonColumn buttonColumn = new DataGridViewButtonColumn();
            buttonColumn.Name = "apagar";
            buttonColumn.Text = "X";
            buttonColumn.HeaderText = "Apagar";
            buttonColumn.UseColumnTextForButtonValue = true;
            buttonColumn.Width = 70;

            // The button column is inserted once, checked by name. Its name "apagar" is what
            // dgvBiometrias_CellClick tests.
            if (dgvBiometrias.Columns["apagar"] == null)
            {
                dgvBiometrias.Columns.Insert(2, buttonColumn);
            }
            dgvBiometrias.DataSource = listaBiometrias;

            // Preselects the first empty slot: no print 1 selects index 0, print 1 alone selects
            // index 1, and both stored leave the selection unchanged.
            if (!listaBiometrias.Any(x => x.Numero == 1))
            {
                cbDigitalNum.SelectedIndex = 0;
            }
            else if (!listaBiometrias.Any(x => x.Numero == 2))
            {
                cbDigitalNum.SelectedIndex = 1;
            }

            // When there are no prints the grid is hidden, which uncovers label5 lying under it in
            // pnlBiometrias.
            if (listaBiometrias.Any())
            {
                dgvBiometrias.Visible = true;
            }
            else
            {
                dgvBiometrias.Visible = false;
            }

        }

        /// <summary>
        /// Sizes the form and shows the biometric areas by type and manufacturer. BIOMETRIA with
        /// Linear gives 710 px with the stored-prints panel; Control iD, Intelbras or Hikvision
        /// give 570 px without it. BIOMETRIA with Virdi falls to the else branch and hides the
        /// biometric group. Other types give 240 px, or 270 px for SENHA. BIOMETRIA with a null
        /// manufacturer changes nothing but the position.
        /// </summary>
        private void AjustarCampos()
        {
            if (dcDispositivo.TipoDispositivo != null && dcDispositivo.TipoDispositivo == Enumeration.TipoDispositivo.BIOMETRIA && biometriaFabricante != Enumeration.EquipamentoFabricante.VIRDI)
            {
                if (biometriaFabricante == Enumeration.EquipamentoFabricante.CONTROL_ID || biometriaFabricante == Enumeration.EquipamentoFabricante.INTELBRAS || biometriaFabricante == Enumeration.EquipamentoFabricante.HIKVISION)
                {
                    Height = 570;
                    lbBiometriasCadastradas.Visible = false;
                    pnlBiometrias.Visible = false;
                    gbBiometria.Visible = true;
                }
                else if (biometriaFabricante == Enumeration.EquipamentoFabricante.LINEAR)
                {
                    Height = 710;
                    lbBiometriasCadastradas.Visible = true;
                    pnlBiometrias.Visible = true;
                    gbBiometria.Visible = true;
                }
            }
            else
            {
                lbBiometriasCadastradas.Visible = false;
                pnlBiometrias.Visible = false;
                gbBiometria.Visible = false;

                if (dcDispositivo.TipoDispositivo != null && dcDispositivo.TipoDispositivo == Enumeration.TipoDispositivo.SENHA)
                {
                    Height = 270;
                }
                else
                {
                    Height = 240;
                }
            }

            // Recenters after the height change so the taller or shorter form stays centred.
            CenterToParent();
        }

        /// <summary>
        /// Chooses how the owner is shown. A given resident row shows its name. An edited device
        /// with an owner shows that owner's person name, or its vehicle as brand - model - color -
        /// plate. Otherwise cbMorador is filled for picking an owner.
        /// </summary>
        private void CarregarDadosSelecao()
        {
            cbMorador.Visible = false;
            lblMoradorVeiculo.Visible = false;

            if (moradorSelecionado != null)
            {
                lblMoradorVeiculo.Text = moradorSelecionado.nome;
                lblMoradorVeiculo.Visible = true;
                SetPlacaDispositivoControl(moradorSelecionado.id_local);                
                return;
            }

            if (dispositivo != null)
            {
                if (dispositivo.morador_id_local != null)
                {
                    using (IntegradorDbContext db = new IntegradorDbContext())
                    {
                        lblMoradorVeiculo.Text = db.Morador.Where(x => x.id_local == dispositivo.morador_id_local)
                            .Select(x => x.pessoa_id_local.HasValue ? x.pessoa.nome : x.veiculo.marca.nome + " - " + x.veiculo.modelo.nome + " - " + x.veiculo.cor.nome + " - " + x.veiculo.placa).FirstOrDefault();
                        lblMoradorVeiculo.Visible = true;                        
                        // Passes the owner's vehicle plate, or null, to dcDispositivo.
                        SetPlacaDispositivoControl(dispositivo.morador_id_local);
                    }                                        
                    return;
                }
            }

            // Reached only when no owner is known. cbMorador then becomes the source of the
            // owner's id in btSalvar_Click.
            CarregarMoradores();
            cbMorador.Visible = true;
        }          

        /// <summary>
        /// Gives dcDispositivo the plate of the resident's vehicle. It sets null when the id is
        /// null, no row matches, or the row has no vehicle.
        /// </summary>
        private void SetPlacaDispositivoControl(int? moradorIdLocal)
        {
            if(moradorIdLocal == null)
            {
                dcDispositivo.Placa = null;
                return;
            }

            using (IntegradorDbContext db = new IntegradorDbContext())
            {
                var morador = db.Morador.FirstOrDefault(x => x.id_local == moradorIdLocal);
                if (morador != null && morador.veiculo_id_local != null)
                {
                    dcDispositivo.Placa = morador.veiculo.placa;
                    return;
                }
            }
            dcDispositivo.Placa = null;
        }

        /// <summary>
        /// Lists active, non-visitor groups by name, with a blank entry of grupo 0 at index 0.
        /// SelectedIndex -1 leaves nothing chosen; the group handler ignores indexes of 0 and
        /// below, and save rejects a null or 0 value.
        /// </summary>
        private void CarregarGrupos()
        {
            using (IntegradorDbContext db = new IntegradorDbContext())
            {
                var grupos = db.Grupo.Where(x => x.ativo && !x.visitante).OrderBy(x => x.nome).ToList();
                grupos.Insert(0, new Grupo { nome = "", grupo = 0});
                cbGrupo.DisplayMember = "nome";
                cbGrupo.ValueMember = "grupo";
                cbGrupo.DataSource = grupos;
                cbGrupo.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Lists the active residents of the unit. Ordering by the boolean keys puts false first:
        /// rows without a person come first, and within each block rows without a vehicle come
        /// first, then by display name. The anonymous id_local becomes SelectedValue, which save
        /// reads as int?.
        /// </summary>
        public void CarregarMoradores()
        {
            using (IntegradorDbContext db = new IntegradorDbContext())
            {
                var moradores = db.Morador.Where(x => x.ativo && x.unidade_id == dispositivo.unidade_id).OrderBy(x => x.pessoa_id_local != null).ThenBy(x => x.veiculo_id_local != null)
                    .ThenBy(x => x.pessoa_id_local != null ? x.pessoa.nome : x.veiculo.marca.nome + " - " + x.veiculo.modelo.nome + " - " + x.veiculo.cor.nome + " - " + x.veiculo.placa)
                    .Select(x => new { id_local = x.id_local, nome = x.pessoa_id_local != null ? x.pessoa.nome : x.veiculo.marca.nome + " - " + x.veiculo.modelo.nome + " - " + x.veiculo.cor.nome + " - " + x.veiculo.placa }).ToList();
                cbMorador.DisplayMember = "nome";
                cbMorador.ValueMember = "id_local";
                cbMorador.DataSource = moradores;
                cbMorador.SelectedIndex = -1;
            }
        }

        /// <summary>
        /// Replaces the combo items with the reader names found by BiometriaController, then
        /// selects the first one if any are found.
        /// </summary>
        private void ProcurarDispositivosLeituraBiometria()
        {
            List<string> dispositivos = BiometriaController.ProcurarDispositivos();
            cbDispositivos.Items.Clear();
            if (dispositivos.Count > 0)
            {
                foreach (string dispositivo in dispositivos)
                {
                    cbDispositivos.Items.Add(dispositivo);
                }
                cbDispositivos.SelectedIndex = 0;
            }
        }
        /// <summary>
        /// Uses the combo index as the reader number. Success records that index; failure drops the
        /// controller, clears the index and shows an error. ReadComboSelectedIndex lets it run off
        /// the UI thread, and with no selection the index is -1.
        /// </summary>
        private void ConectarDispositivo()
        {
            biometriaController = new BiometriaController();
            short? dispositivoConectadoTemp = 0;
            dispositivoConectadoTemp = Convert.ToInt16(ReadComboSelectedIndex(cbDispositivos));
            if (biometriaController.ConectarDispositivo(dispositivoConectadoTemp.GetValueOrDefault()))
            {
                dispositivoConectado = dispositivoConectadoTemp;
            }
            else
            {
                biometriaController = null;
                dispositivoConectado = null;
                MessageBox.Show("Não foi possível fazer uma conexão com o leitor biométrico.", "Erro", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        /// <summary>
        /// Connects only for Linear and a valid selection that differs from the connected index. A
        /// null dispositivoConectado never equals an index, so the first valid pick connects.
        /// </summary>
        private void cbDispositivos_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbDispositivos.SelectedIndex != (int?)dispositivoConectado && cbDispositivos.SelectedIndex >= 0 && biometriaFabricante == Enumeration.EquipamentoFabricante.LINEAR)
            {
                ConectarDispositivo();
            }
        }

        private void btCapturarDigital_Click(object sender, EventArgs e)
        {
            IniciarCapturaDigitais();
        }
        /// <summary>
        /// Resets the previous capture, disables the button and branches on the manufacturer.
        /// numDigital is the finger slot, the combo index plus 1.
        /// </summary>
        private void IniciarCapturaDigitais()
        {
            LimparCapturaDigitais();
            btCapturarDigital.Enabled = false;
            int numDigital = cbDigitalNum.SelectedIndex + 1;

            // Linear and Control iD share the worker path, except that a Control iD terminal entry
            // (MODULO) takes the remote path below and returns.
            if (biometriaFabricante == Enumeration.EquipamentoFabricante.LINEAR || biometriaFabricante == Enumeration.EquipamentoFabricante.CONTROL_ID)
            {
                if (biometriaFabricante == Enumeration.EquipamentoFabricante.CONTROL_ID && (listBiometriaLeituraDevice == null || cbDispositivos.SelectedIndex < 0))
                {
                    LogManager.Add(null, Enumeration.LogTipo.ERRO, "Não há leitoras conectadas no momento");
                    return;
                }

                BiometriaLeituraDevice biometriaSelecionada = null;
                if (biometriaFabricante == Enumeration.EquipamentoFabricante.CONTROL_ID)
                {
                    // The combo index selects the parallel list element, so the list must have
                    // been filled together with the combo.
                    biometriaSelecionada = listBiometriaLeituraDevice.ElementAt(cbDispositivos.SelectedIndex);
                }


                if (biometriaSelecionada != null && biometriaFabricante == Enumeration.EquipamentoFabricante.CONTROL_ID && biometriaSelecionada.tipo == BiometriaLeituraDeviceTipo.MODULO)
                {
                    // A new random token per request. Only a FinalizarCapturaBiometria call
                    // carrying the same value completes this capture.
                    idCapturaBiometria = new Random().Next(100000);
                    // Sends the request off the UI thread, and only when equipment connection is
                    // enabled. A missing or inactive terminal is only logged, and the timer later
                    // reports the timeout.
                    Task.Factory.StartNew(() =>
                    {
                        if (GlobalVariables.Conectar_equipamentos)
                        {
                            if (!GlobalVariables.ControlIdAtiva())
                            {
                                LogManager.Add(null, Enumeration.LogTipo.ERRO, "Não há terminais control id ativos no sistema");
                                return;
                            }
                            else
                            {
                                var controlIdController = GlobalVariables.listControlIdController.Where(x => x.GetControladoraControlId().ModuloId == biometriaSelecionada.moduloId).FirstOrDefault();
                                if (controlIdController == null)
                                {
                                    LogManager.Add(null, Enumeration.LogTipo.ERRO, "Terminal selecionado não está ativo no sistema");
                                    return;
                                }
                                else
                                {
                                    controlIdController.RemoteCaptureFingerprint(idCapturaBiometria);
                                }
                            }
                        }
                    });

                    // The timeout starts alongside the request. The 50 ms wait blocks the UI
                    // thread briefly before the waiting panel is shown.
                    timerCapturaRemota.Enabled = true;
                    Task.Delay(50).Wait();
                    pnCapturaBiometriaRemota.Visible = true;
                    return;
                }

                // Linear connects lazily when no reader is connected yet, using the current combo
                // selection.
                if (biometriaFabricante == Enumeration.EquipamentoFabricante.LINEAR && !dispositivoConectado.HasValue)
                {
                    ConectarDispositivo();
                }

                // A worker that is still cancelling gets a single 1 s wait. If it is still busy
                // afterwards, RunWorkerAsync is skipped, since calling it on a busy
                // BackgroundWorker throws InvalidOperationException.
                if (bgwCapturaDigitais.IsBusy && bgwCapturaDigitais.CancellationPending)
                {
                    Thread.Sleep(1000);
                }

                if (!bgwCapturaDigitais.IsBusy)
                {
                    bgwCapturaDigitais.RunWorkerAsync();
                }
            }
            else if (biometriaFabricante == Enumeration.EquipamentoFabricante.INTELBRAS)
            {
                // The Intelbras controller is built once and draws into both picture boxes. Each
                // capture reinitialises it and runs DoCapture on a new background thread.
                if (intelbrassCM351 == null)
                {
                    intelbrassCM351 = new Controller.Intelbras.IntelbrasCM351Controller();
                    intelbrassCM351.Conecta(pbDigital1, pbDigital2);
                }

                intelbrassCM351.InicializaCaptura();
                captureThread = new Thread(new ThreadStart(intelbrassCM351.DoCapture));
                captureThread.IsBackground = true;
                captureThread.Start();
            }
            else if (biometriaFabricante == Enumeration.EquipamentoFabricante.VIRDI)
            {
                // Virdi enrolls one finger synchronously on the UI thread, starting from the
                // current FIR text. Error code 0 keeps the new template text; any other code is
                // shown in a message box. The device is closed afterwards.
                ucBioBSP.MaxFingersForEnroll = 1;
                extraction.Enroll("1004", szTextEnrolledFIR);

                if (ucBioBSP.ErrorCode != 0)
                {
                    MessageBox.Show("Erro: " + ucBioBSP.ErrorCode.ToString());
                }
                else if (ucBioBSP.ErrorCode == 0)
                {
                    szTextEnrolledFIR = extraction.TextFIR;
                }

                device.Close(255);
            }
            else if (biometriaFabricante == Enumeration.EquipamentoFabricante.HIKVISION)
            {
                // Hikvision needs the reader list built by CarregarBiometriaLeituraDevices, and
                // every entry it holds is a MODULO terminal.
                if (listBiometriaLeituraDevice == null)
                {
                    LogManager.Add(null, Enumeration.LogTipo.ERRO, "Não há leitoras conectadas no momento");
                    return;
                }

                BiometriaLeituraDevice biometriaSelecionada = null;
                biometriaSelecionada = listBiometriaLeituraDevice.ElementAt(cbDispositivos.SelectedIndex);

                if (biometriaSelecionada != null && biometriaFabricante == Enumeration.EquipamentoFabricante.HIKVISION && biometriaSelecionada.tipo == BiometriaLeituraDeviceTipo.MODULO)
                {
                    pnCapturaBiometriaRemota.Visible = true;
                    // The task asks the matching active terminal for slot numDigital and returns
                    // its Base64 template. It returns null when equipment connection is off, no
                    // Hikvision terminal is active, or none matches the module.
                    Task.Factory.StartNew(() =>
                    {
                        if (GlobalVariables.Conectar_equipamentos)
                        {
                            if (!GlobalVariables.HikvisionFacialAtivo())
                            {
                                LogManager.Add(null, Enumeration.LogTipo.ERRO, "Não há terminais hikvision ativos no sistema");
                            }
                            else
                            {
                                var hikVisionController = GlobalVariables.listHikvisionFacialController.Where(x => x.GetFacial().ModuloId == biometriaSelecionada.moduloId).FirstOrDefault();
                                if (hikVisionController == null)
                                {
                                    LogManager.Add(null, Enumeration.LogTipo.ERRO, "Terminal selecionado não está ativo no sistema");
                                }
                                else
                                {
                                    return hikVisionController.CapturarDigital(numDigital);
                                }
                            }
                        }
                        return null;
                    }).ContinueWith(x =>
                     {
                         // The continuation runs on the UI synchronization context. A blank result
                         // is treated like a timeout: reset, log and warn.
                         if (string.IsNullOrWhiteSpace(x.Result))
                         {
                             LimparCapturaDigitais();
                             LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Cancelamento de captura de biometria: Timeout", DateTime.Now);
                             MessageBox.Show("O terminal biométrico não conseguiu identificar uma biometria, tente novamente.", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                             return;
                         }

                         pbCapturaBiometriaRemota.Image = Resources.sucesso;
                         pbCapturaBiometriaRemota.SizeMode = PictureBoxSizeMode.CenterImage;
                         lbBiometriaCapturada.Visible = true;
                         // Both slots are built from the same decoded template, and save stores
                         // biometria1 into the chosen slot.
                         biometria1 = new BiometriaHikvision(null,null, Convert.FromBase64String(x.Result));
                         biometria2 = new BiometriaHikvision(null,null, Convert.FromBase64String(x.Result));

                         btCapturarDigital.Text = "Reiniciar captura";
                         btCapturarDigital.Enabled = true;
                     }, TaskScheduler.FromCurrentSynchronizationContext());
                    Task.Delay(50).Wait();
                }
            }
        }

        /// <summary>
        /// Completes a Control iD remote capture. A user_id that differs from the pending token is
        /// ignored. The timer is stopped before it can report a timeout, and the token is reset to
        /// 0 so a repeated callback is ignored. Quality 100 is above the minimum of 50. It updates
        /// controls directly, so it must be called on the UI thread.
        /// </summary>
        public void FinalizarCapturaBiometria(long user_id, string templateImage64)
        {
            if (idCapturaBiometria != user_id)
            {
                return;
            }

            timerCapturaRemota.Enabled = false;

            pbCapturaBiometriaRemota.Image = Resources.sucesso;
            pbCapturaBiometriaRemota.SizeMode = PictureBoxSizeMode.CenterImage;
            lbBiometriaCapturada.Visible = true;
            idCapturaBiometria = 0;

            biometria1 = new BiometriaControlId(null, null, Convert.FromBase64String(templateImage64),100);
            biometria2 = new BiometriaControlId(null, null, Convert.FromBase64String(templateImage64), 100);

            btCapturarDigital.Text = "Reiniciar captura";
            btCapturarDigital.Enabled = true;
        }

        public void DispositivoNaoCadastrado(Enumeration.TipoDispositivo tipo, String serial)
        {
            // Same filtering as the gate handler, marshalled through Util.InvokeIfRequired. It
            // also marks the entry method as LEITORA, sets no counter, and logs any exception
            // instead of throwing it.
            Util.InvokeIfRequired(dcDispositivo, () =>
            {
                try
                {
                    if (!string.IsNullOrWhiteSpace(dcDispositivo.SerialExibicao) || dcDispositivo.TipoDispositivo == Enumeration.TipoDispositivo.BIOMETRIA)
                    {
                        //Se já existe serial ou o dispositivo é biometria, não faz nada.
                        return;
                    }

                    using (IntegradorDbContext db = new IntegradorDbContext())
                    {
                        var tiposDispositivosValidos = new Enumeration.TipoDispositivo[]
                        {
                        Enumeration.TipoDispositivo.CONTROLE_TX,
                        Enumeration.TipoDispositivo.TAG_ATIVO,
                        Enumeration.TipoDispositivo.CARTAO,
                        Enumeration.TipoDispositivo.CARTAO_VISITANTE,
                        Enumeration.TipoDispositivo.TAG_PASSIVO
                        };

                        if (!tiposDispositivosValidos.Contains(tipo))
                        {
                            //Se o dispositivo cadastrado não é um controle tx ou tag, não faz nada
                            return;
                        }

                        if (db.Dispositivo.Where(x => x.ativo && x.tipo_id == (byte)tipo && x.serial == serial).Any())
                        {
                            //Se o dispositivo cadastrado já existe com o tipo controle ou tag, não faz nada.
                            return;
                        }

                        dcDispositivo.MetodoEntrada = Enumeration.MetodoEntradaDispositivo.LEITORA;
                        dcDispositivo.TipoDispositivo = tipo;
                        dcDispositivo.Serial = serial;
                        dcDispositivo.SerialExibicao = serial;
                    }
                }
                catch (Exception erro)
                {
                    LogManager.Add(null, Enumeration.LogTipo.EXCECAO, erro.Message + "------" + erro.StackTrace);
                }
            });
        }

        /// <summary>
        /// Returns the capture area to its idle state: button text restored and enabled, both
        /// prints cleared, images and bars emptied, remote panel hidden and the waiting image
        /// restored. It runs before each capture, on a timeout, on a Hikvision failure and in
        /// AtualizarIntegracao.
        /// </summary>
        private void LimparCapturaDigitais()
        {
            Util.InvokeIfRequired(btCapturarDigital, () =>
            {
                btCapturarDigital.Text = "Iniciar captura";
                btCapturarDigital.Enabled = true;
            });
            

            moradorIdentificador = null;
            biometria1 = null;
            biometria2 = null;
            pbDigital1.Image = null;
            pbDigital2.Image = null;

            Util.ProgressBarSetValue(this, prbDigital1, 0);
            Util.ProgressBarSetValue(this, prbDigital2, 0);

            Util.InvokeIfRequired(pnCapturaBiometriaRemota, () =>
            {
                pnCapturaBiometriaRemota.Visible = false;
            });

            Util.InvokeIfRequired(lbBiometriaCapturada, () =>
            {
                lbBiometriaCapturada.Visible = false;
            });

            Util.InvokeIfRequired(pbCapturaBiometriaRemota, () =>
            {
                pbCapturaBiometriaRemota.Image = Resources.aguarde;
                pbCapturaBiometriaRemota.SizeMode = PictureBoxSizeMode.Zoom;
            });
        }

        /// <summary>
        /// The attribute lets the catch block receive corrupted-state exceptions, such as access
        /// violations, under .NET Framework. The method runs on the worker thread, and every UI
        /// update goes through Util.InvokeIfRequired or Util.ProgressBarSetValue.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        private void bgwCapturaDigitais_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Iniciando captura de digitais para equipmaneto de fabricante " + biometriaFabricante);

                if (biometriaFabricante == Enumeration.EquipamentoFabricante.LINEAR)
                {
                    LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Capturando digitais Linear");

                    // Without a connected reader the worker ends at once, and RunWorkerCompleted
                    // still re-enables the button.
                    if (!dispositivoConectado.HasValue)
                    {
                        return;
                    }

                    // Turns the reader LED on. The finally block turns it off even after a cancel
                    // or an exception.
                    OA99_PLUS_DEMO.Win32.AvzOpenLED(dispositivoConectado.Value);
                    try
                    {

                    // Retries every 50 ms until print 1 reaches quality 50, showing each attempt.
                    // For example, attempts of 32, 47 and 63 stop on the third. Cancellation is
                    // checked on each pass.
                    while (biometria1 == null || biometria1.Qualidade.GetValueOrDefault() < BIOMETRIA_QUALIDADE_MINIMA)
                    {
                        if (bgwCapturaDigitais.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }
                        Thread.Sleep(50);
                        biometria1 = biometriaController.CapturarDigital(GlobalVariables.BIOMETRIA_TEMP_PATH_DIGITAL1, 1);
                        Util.InvokeIfRequired(this, () => pbDigital1.Image = biometria1.DigitalImage);
                        if (!this.IsDisposed)
                        {
                            Util.ProgressBarSetValue(this, prbDigital1, biometria1.Qualidade.GetValueOrDefault());
                        }
                    }

                    byte[] captura2 = null;
                    // Keeps reading raw frames while CompararDigitais reports a match against
                    // print 1, so print 2 is read only after a frame that does not match. Clone
                    // copies the shared reader buffer so later reads cannot alter captura2.
                    while (captura2 == null || biometriaController.CompararDigitais(biometria1.DigitalBytes, captura2))
                    {
                        if (bgwCapturaDigitais.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }
                        Thread.Sleep(50);
                        biometriaController.CapturarDigital();
                        captura2 = (byte[])OA99_PLUS_DEMO.Win32.gpImage.Clone();
                    }

                    // Same quality loop as print 1, saved under the second temporary path.
                    while (biometria2 == null || biometria2.Qualidade.GetValueOrDefault() < BIOMETRIA_QUALIDADE_MINIMA)
                    {
                        if (bgwCapturaDigitais.CancellationPending)
                        {
                            e.Cancel = true;
                            return;
                        }
                        Thread.Sleep(50);
                        biometria2 = biometriaController.CapturarDigital(GlobalVariables.BIOMETRIA_TEMP_PATH_DIGITAL2, 2);
                        Util.InvokeIfRequired(this, () => pbDigital2.Image = biometria2.DigitalImage);
                        if (!this.IsDisposed)
                        {
                            Util.ProgressBarSetValue(this, prbDigital2, biometria2.Qualidade.GetValueOrDefault());
                        }
                    }

                    }
                    finally
                    {
                        OA99_PLUS_DEMO.Win32.AvzCloseLED(dispositivoConectado.Value);
                    }

                }
                else if (biometriaFabricante == Enumeration.EquipamentoFabricante.CONTROL_ID)
                {
                    LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Capturando digitais ControlId");

                    // Local iDBio loop for print 1. A capture with a non-OK code is logged and
                    // retried after the next 50 ms pause.
                    while (biometria1 == null || biometria1.Qualidade.GetValueOrDefault() < BIOMETRIA_QUALIDADE_MINIMA)
                    {
                        if (bgwCapturaDigitais.CancellationPending)
                        {
                            LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Captura de digitais cancelada");
                            idbio.CancelCapture();
                            e.Cancel = true;
                            return;
                        }
                        Thread.Sleep(50);
                        string templateImage;
                        byte[] imagem;
                        uint width, height;
                        int templateQuality;
                        var resultado = idbio.CaptureImageAndTemplate(out templateImage, out imagem, out width, out height, out templateQuality);
                        if (resultado != RetCode.OK)
                        {
                            LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Captura de digitais - Falha ao capturar digitais: " + resultado);
                            continue;
                        }

                        using (IntegradorDbContext db = new IntegradorDbContext())
                        {
                            // The template comes from IDKit or the hub when Control iD validation
                            // is online, meaning equipment connection with Control iD online or
                            // any active REST API module that validates online. Otherwise the
                            // iDBio's own template and quality are used.
                            if ((GlobalVariables.Conectar_equipamentos && GlobalVariables.ControlIdOnline()) || db.Modulo.Where(x => x.ativo && x.modulo_tipo_id == (int)Enumeration.ModuloTipo.REST_API_CONTROL_ID && x.validacao_online == true).Any())
                            {
                                // The IDKit template is built here only when equipment connection
                                // is enabled. Otherwise the server builds it through the hub.
                                if (GlobalVariables.Conectar_equipamentos)
                                {
                                    LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Captura de digitais - Modo online");

                                    byte[] template = Controller.FenlazaIDKitController.GetTemplate(imagem, (int)width, (int)height);
                                    int qualidade = Controller.FenlazaIDKitController.GetTemplateQuality(template);
                                    biometria1 = new BiometriaControlId(imagem, Util.ImageBufferToBitmap(imagem, width, height), template, qualidade);
                                }
                                else
                                {
                                    biometria1 = HubClientController.GetTemplateControlId(imagem, width, height);
                                }
                            }
                            else
                            {
                                LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Captura de digitais - Modo offline");

                                biometria1 = new BiometriaControlId(imagem, Util.ImageBufferToBitmap(imagem, width, height), Convert.FromBase64String(templateImage), templateQuality);
                            }
                        }
                        // The image is written to the temporary folder so SalvarArquivos can later
                        // copy it into the history folder.
                        SalvarImagem(GlobalVariables.BIOMETRIA_TEMP_PATH_DIGITAL1, biometria1.DigitalImage);
                        Util.InvokeIfRequired(this, () => pbDigital1.Image = biometria1.DigitalImage);
                        if (!this.IsDisposed)
                        {
                            Util.ProgressBarSetValue(this, prbDigital1, biometria1.Qualidade.GetValueOrDefault());
                        }
                    }

                    // Same as print 1, but failed captures are retried without logging.
                    while (biometria2 == null || biometria2.Qualidade.GetValueOrDefault() < BIOMETRIA_QUALIDADE_MINIMA)
                    {
                        if (bgwCapturaDigitais.CancellationPending)
                        {
                            idbio.CancelCapture();
                            e.Cancel = true;
                            return;
                        }
                        Thread.Sleep(50);
                        string templateImage;
                        byte[] imagem;
                        uint width, height;
                        int templateQuality;
                        var resultado = idbio.CaptureImageAndTemplate(out templateImage, out imagem, out width, out height, out templateQuality);
                        if (resultado == RetCode.OK)
                        {
                            using (IntegradorDbContext db = new IntegradorDbContext())
                            {
                                if ((GlobalVariables.Conectar_equipamentos && GlobalVariables.ControlIdOnline()) || db.Modulo.Where(x => x.ativo && x.modulo_tipo_id == (int)Enumeration.ModuloTipo.REST_API_CONTROL_ID && x.validacao_online == true).Any())
                                {
                                    if (GlobalVariables.Conectar_equipamentos)
                                    {
                                        byte[] template = Controller.FenlazaIDKitController.GetTemplate(imagem, (int)width, (int)height);
                                        int qualidade = Controller.FenlazaIDKitController.GetTemplateQuality(template);
                                        biometria2 = new BiometriaControlId(imagem, Util.ImageBufferToBitmap(imagem, width, height), template, qualidade);
                                    }
                                    else
                                    {
                                        biometria2 = HubClientController.GetTemplateControlId(imagem, width, height);
                                    }
                                }
                                else
                                {
                                    biometria2 = new BiometriaControlId(imagem, Util.ImageBufferToBitmap(imagem, width, height), Convert.FromBase64String(templateImage), templateQuality);
                                }
                            }
                            SalvarImagem(GlobalVariables.BIOMETRIA_TEMP_PATH_DIGITAL2, biometria2.DigitalImage);
                            Util.InvokeIfRequired(this, () => pbDigital2.Image = biometria2.DigitalImage);
                            if (!this.IsDisposed)
                            {
                                Util.ProgressBarSetValue(this, prbDigital2, biometria2.Qualidade.GetValueOrDefault());
                            }
                        }
                    }
                }
            }
            catch (Exception erro)
            {
                // The error is logged and any iDBio capture is cancelled. The worker then
                // completes normally, so RunWorkerCompleted re-enables the button.
                LogManager.Add(null, Enumeration.LogTipo.EXCECAO, "Erro ao capturar digitais: " + erro.Message + "------" + erro.StackTrace);
                idbio.CancelCapture();
            }
        }

        /// <summary>
        /// Creates the folder, deletes any previous file (File.Delete does nothing when the file is
        /// absent) and saves the image at that path.
        /// </summary>
        public void SalvarImagem(string path, Image imagem)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.Delete(path);
            imagem.Save(path);
        }

        /// <summary>
        /// The parameters are not used. It archives the temporary capture files and resets the
        /// capture area and the button text.
        /// </summary>
        public void AtualizarIntegracao(string dispositivo, int moradorId, byte[] biometriaFeature)
        {
            SalvarArquivos();
            LimparCapturaDigitais();
            Util.setButtonText(this, btCapturarDigital, "Iniciar captura");
        }

        string GerarPath(int bloco, int unidade, int morador)
        {
            string path = GlobalVariables.BIOMETRIA_HISTORICO_PATH + "\\Morador\\" + bloco + "\\" + unidade + "\\" + morador + "\\" + string.Format("{0:yyyy'_'MM'_'dd'T'HH'_'mm'_'ss}", DateTime.Now);
            return path;
        }

        /// <summary>
        /// Copies every file under the temporary folder into a new history folder, overwriting, by
        /// replacing the temporary root in each path. It does nothing when the temporary folder is
        /// missing, and it needs moradorSelecionado with an id_local.
        /// </summary>
        private void SalvarArquivos()
        {
            if (!Directory.Exists(GlobalVariables.BIOMETRIA_TEMP_PATH))
            {
                return;
            }
            string path = GerarPath(moradorSelecionado.bloco_id, moradorSelecionado.unidade_id, moradorSelecionado.id_local.Value);
            Directory.CreateDirectory(path);

            foreach (string file in Directory.GetFiles(GlobalVariables.BIOMETRIA_TEMP_PATH, "*.*", SearchOption.AllDirectories))
            {
                File.Copy(file, file.Replace(GlobalVariables.BIOMETRIA_TEMP_PATH, path), true);
            }
        }

        /// <summary>
        /// Updates enablement and layout for the new type. QR_CODE with a resident row shows the
        /// resident's id, or id_local when id is null. BIOMETRIA sets up the readers.
        /// </summary>
        private void dcDispositivo_SelectedTipoDispositivoChanged(int tipoDispositivo)
        {
            AtualizarSelecaoTipoDispositivo(tipoDispositivo);

            if (dcDispositivo.TipoDispositivo == Enumeration.TipoDispositivo.QR_CODE && moradorSelecionado != null)
            {
                dcDispositivo.SerialExibicao = (moradorSelecionado.id ?? moradorSelecionado.id_local).ToString();
            }
            else if (dcDispositivo.TipoDispositivo == Enumeration.TipoDispositivo.BIOMETRIA)
            {
                ConfigurarFormBiometrias();
            }
        }

        /// <summary>
        /// Does nothing until both the manufacturer and the type are known. Virdi adopts the
        /// resident's active biometric row as dispositivo, so save updates it, seeds the FIR text
        /// and starts the controller's capture. Other manufacturers rebuild the reader list.
        /// </summary>
        private void ConfigurarFormBiometrias()
        {
            if (biometriaFabricante == null || dcDispositivo.TipoDispositivo == null)
            {
                return;
            }

            if (biometriaFabricante == Enumeration.EquipamentoFabricante.VIRDI)
            {
                if (GlobalVariables.ID_CONDOMINIO != 1516)
                {
                    if (moradorSelecionado != null)
                    {
                        if (dispositivo == null)
                        {
                            using (IntegradorDbContext db = new IntegradorDbContext())
                            {
                                var retorno = db.Dispositivo.FirstOrDefault(x => x.ativo && x.morador_id_local == moradorSelecionado.id_local && x.tipo_id == (byte)Enumeration.TipoDispositivo.BIOMETRIA);
                                if (retorno != null)
                                {
                                    dispositivo = retorno;
                                }
                            }
                        }
                        if (dispositivo != null && dispositivo.fingerprint1 != null)
                        {
                            szTextEnrolledFIR = Convert.ToBase64String(dispositivo.fingerprint1);
                        }
                    }
                }
                VirdiFOH02S.FingerPrintCapture();
            }

            else
            {
                CarregarBiometriaLeituraDevices();
            }
        }

        /// <summary>
        /// Enables gbBiometria only when the type, either passed in or read from dcDispositivo, is
        /// BIOMETRIA within the bound tested. When no type is known the enablement is left as is.
        /// It always reloads the layout and stored prints.
        /// </summary>
        private void AtualizarSelecaoTipoDispositivo(int? tipoDispositivo = null)
        {
            if (tipoDispositivo != null)
            {
                gbBiometria.Enabled = tipoDispositivo > 0 && (Enumeration.TipoDispositivo)tipoDispositivo == Enumeration.TipoDispositivo.BIOMETRIA;
            }
            else
            {
                if (dcDispositivo.TipoDispositivo != null)
                {
                    gbBiometria.Enabled = dcDispositivo.TipoDispositivo > Enumeration.TipoDispositivo.BOTOEIRA && dcDispositivo.TipoDispositivo == Enumeration.TipoDispositivo.BIOMETRIA;
                }
            }

            CarregarBiometrias();
        }

        /// <summary>
        /// Rebuilds the reader list and the combo together. For Control iD the list is the iDBio
        /// reader first when connected, then the active REST API modules; for Hikvision it is the
        /// active Hikvision_Facial modules. An empty list leaves the combo empty, so capture logs
        /// that no reader is connected. Other manufacturers leave both unchanged.
        /// </summary>
        private void CarregarBiometriaLeituraDevices()
        {
            if (biometriaFabricante == Enumeration.EquipamentoFabricante.CONTROL_ID)
            {
                listBiometriaLeituraDevice = new List<BiometriaLeituraDevice>();

                if (iDBioConectado)
                {
                    listBiometriaLeituraDevice.Add(new BiometriaLeituraDevice { nome = "iDBio", tipo = BiometriaLeituraDeviceTipo.ID_BIO });
                }

                using (IntegradorDbContext db = new IntegradorDbContext())
                {
                    if (GlobalVariables.ControlIdAtiva() || db.Modulo.Any(x => x.ativo && x.modulo_tipo_id == (int)Enumeration.ModuloTipo.REST_API_CONTROL_ID))
                    {
                        listBiometriaLeituraDevice.AddRange(db.Modulo.Where(x => x.ativo && x.modulo_tipo_id == (int)Enumeration.ModuloTipo.REST_API_CONTROL_ID)
                            .Select(x => new { nome = x.nome, moduloId = x.modulo }).ToList()
                            .Select(x => new BiometriaLeituraDevice { nome = x.nome, tipo = BiometriaLeituraDeviceTipo.MODULO, moduloId = x.moduloId }));
                    }
                }

                cbDispositivos.Items.Clear();

                if (listBiometriaLeituraDevice.Count > 0)
                {
                    foreach (BiometriaLeituraDevice biometria in listBiometriaLeituraDevice)
                    {
                        cbDispositivos.Items.Add(biometria.nome);
                    }
                    cbDispositivos.SelectedIndex = 0;
                }
            }
            else if (biometriaFabricante == Enumeration.EquipamentoFabricante.HIKVISION)
            {
                listBiometriaLeituraDevice = new List<BiometriaLeituraDevice>();

                using (IntegradorDbContext db = new IntegradorDbContext())
                {
                    if (GlobalVariables.HikvisionFacialAtivo() || db.Modulo.Any(x => x.ativo && x.modulo_tipo_id == (int)Enumeration.ModuloTipo.Hikvision_Facial))
                    {
                        listBiometriaLeituraDevice.AddRange(db.Modulo.Where(x => x.ativo && x.modulo_tipo_id == (int)Enumeration.ModuloTipo.Hikvision_Facial)
                            .Select(x => new { nome = x.nome, moduloId = x.modulo }).ToList()
                            .Select(x => new BiometriaLeituraDevice { nome = x.nome, tipo = BiometriaLeituraDeviceTipo.MODULO, moduloId = x.moduloId }));
                    }
                }

                cbDispositivos.Items.Clear();

                if (listBiometriaLeituraDevice.Count > 0)
                {
                    foreach (BiometriaLeituraDevice biometria in listBiometriaLeituraDevice)
                    {
                        cbDispositivos.Items.Add(biometria.nome);
                    }
                    cbDispositivos.SelectedIndex = 0;
                }
            }
        }

        /// <summary>
        /// Raised on the UI thread whether the capture finished, was cancelled or failed, so the
        /// button always offers a restart.
        /// </summary>
        private void bgwCapturaDigitais_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            btCapturarDigital.Text = "Reiniciar captura";
            btCapturarDigital.Enabled = true;
        }

        /// <summary>
        /// Cancels the iDBio capture and the worker, and waits 100 ms so the loops can see the
        /// cancellation. It then unsubscribes the controller events, disconnects the Linear reader
        /// and disposes the form.
        /// </summary>
        private void DispositivoCadastro_FormClosing(object sender, FormClosingEventArgs e)
        {
            idbio.CancelCapture();
            bgwCapturaDigitais.CancelAsync();
            Thread.Sleep(100);
            RemoverEventoNaoCadastrado();
            if (biometriaController != null)
            {
                biometriaController.DesconectarDispositivo();
                biometriaController = null;
            }
            Dispose();
        }

        /// <summary>
        /// Mirrors the constructor's subscriptions under the same conditions, so each handler added
        /// there is removed.
        /// </summary>
        private void RemoverEventoNaoCadastrado()
        {
            if (GlobalVariables.listCatracaController != null)
            {
                foreach (CatracaController cat in GlobalVariables.listCatracaController)
                {
                    cat.EventoDispositivoNaoCadastrado -= CatracaController_EventoDispositivoNaoCadastrado;
                }
            }

            if (GlobalVariables.ModuloGuaritaAtivo() && GlobalVariables.listGuaritaController != null)
            {
                foreach (GuaritaController guar in GlobalVariables.listGuaritaController)
                {
                    guar.EventoDispositivoNaoCadastradoGuarita -= GuaritaController_EventoDispositivoNaoCadastrado;
                }
            }
        }

        /// <summary>
        /// Draws a light gray border around the stored-prints panel.
        /// </summary>
        private void pnlBiometrias_Paint(object sender, PaintEventArgs e)
        {
            ControlPaint.DrawBorder(e.Graphics, pnlBiometrias.ClientRectangle, Color.LightGray, ButtonBorderStyle.Solid);
        }

        /// <summary>
        /// Shuts down the iDBio SDK and disconnects the Intelbras reader if one was created.
        /// </summary>
        private void DispositivoCadastro_FormClosed(object sender, FormClosedEventArgs e)
        {
            CIDBio.Terminate();
            if (intelbrassCM351 != null)
            {
                intelbrassCM351.Desconecta();
            }
        }
        /// <summary>
        /// Initialises the hardware for the group's manufacturer. Control iD calls CIDBio.Init: OK
        /// marks the reader connected, a negative code is logged as an error and a positive one as
        /// a warning. Virdi creates the controller and the COM object with its interfaces, then
        /// connects. It runs on every group change.
        /// </summary>
        private void ConfigurarBiometria()
        {
            if (biometriaFabricante == Enumeration.EquipamentoFabricante.LINEAR)
            {
                cbDispositivos.Enabled = true;
            }
            if (biometriaFabricante == Enumeration.EquipamentoFabricante.CONTROL_ID)
            {
                RetCode resultado = CIDBio.Init();

                if (resultado == RetCode.OK)
                {
                    iDBioConectado = true;
                }
                else if ((int)resultado < 0)
                {
                    LogManager.Add(null, Enumeration.LogTipo.ERRO, "Erro ao iniciar leitor biométrico: " + CIDBio.GetErrorMessage(resultado));
                    iDBioConectado = false;
                }
                else
                {
                    LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Aviso ao iniciar leitor biométrico: " + CIDBio.GetErrorMessage(resultado));
                    iDBioConectado = false;
                }
            }
            else if (biometriaFabricante == Enumeration.EquipamentoFabricante.INTELBRAS)
            {
                cbDispositivos.Enabled = true;
            }
            else if (biometriaFabricante == Enumeration.EquipamentoFabricante.VIRDI)
            {
                cbDispositivos.Enabled = true;

                VirdiFOH02S = new VirdiFOH02SCController();

                ucBioBSP = new UCBioBSPCOMLib.UCBioBSP();
                fpData = ucBioBSP.FPData as UCBioBSPCOMLib.IFPData;
                device = ucBioBSP.Device as UCBioBSPCOMLib.IDevice;
                extraction = ucBioBSP.Extraction as UCBioBSPCOMLib.IExtraction;
                fastSearch = ucBioBSP.FastSearch as UCBioBSPCOMLib.IFastSearch;
                matching = ucBioBSP.Matching as UCBioBSPCOMLib.IMatching;

                VirdiFOH02S.ConnectDevice(this);

            }
            else if (biometriaFabricante == Enumeration.EquipamentoFabricante.HIKVISION)
            {
                cbDispositivos.Enabled = true;
            }
        }
        private void DispositivoCadastro_Load(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Ignores the blank entry and no selection. It copies the group's manufacturers into
        /// dcDispositivo and biometriaFabricante, then runs the set-up in order;
        /// ConfigurarBiometria must come before ConfigurarFormBiometrias because iDBioConectado
        /// decides whether the iDBio entry is listed.
        /// </summary>
        private void cbGrupo_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbGrupo.SelectedIndex <= 0)
            {
                return;
            }
            using (IntegradorDbContext db = new IntegradorDbContext())
            {
                if (!int.TryParse(cbGrupo.SelectedValue.ToString(), out int grupo))
                {
                    return;
                }
                Grupo gp = db.Grupo.FirstOrDefault(x => x.grupo == grupo);
                dcDispositivo.EquipamentoFabricante = (Enumeration.EquipamentoFabricante)gp.equipamento_fabricante;
                dcDispositivo.CadastradoraFabricante = (Enumeration.EquipamentoFabricante)gp.cadastradora_fabricante;
                biometriaFabricante = (Enumeration.EquipamentoFabricante)gp.equipamento_fabricante;

                ConfigurarBiometria();

                AjustarCampos();
                ConfigurarFormBiometrias();
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread, so the combo index is read through Invoke. It stops the
        /// one-shot timer and, for a Control iD terminal, asks it to cancel the remote capture. It
        /// then resets the capture area, logs the timeout and warns the user.
        /// </summary>
        private void OnTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            timerCapturaRemota.Enabled = false;
            BiometriaLeituraDevice biometriaSelecionada = null;
            if (biometriaFabricante == Enumeration.EquipamentoFabricante.CONTROL_ID)
            {
                biometriaSelecionada = listBiometriaLeituraDevice.ElementAt(ReadComboSelectedIndex(cbDispositivos));
            }
            if (biometriaSelecionada != null && biometriaFabricante == Enumeration.EquipamentoFabricante.CONTROL_ID && biometriaSelecionada.tipo == BiometriaLeituraDeviceTipo.MODULO)
            {
                if (!GlobalVariables.ControlIdAtiva())
                {
                    LogManager.Add(null, Enumeration.LogTipo.ERRO, "Não há terminais control id ativos no sistema");
                }
                else
                {
                    var controlIdController = GlobalVariables.listControlIdController.Where(x => x.GetControladoraControlId().ModuloId == biometriaSelecionada.moduloId).FirstOrDefault();
                    if (controlIdController == null)
                    {
                        LogManager.Add(null, Enumeration.LogTipo.ERRO, "Terminal selecionado não está ativo no sistema");
                    }
                    else
                    {
                        if (GlobalVariables.Conectar_equipamentos)
                        {
                            Task.Factory.StartNew(() =>
                            {
                                controlIdController.CancelRemoteCapture();
                            });
                        }
                    }
                }

            }

            LimparCapturaDigitais();
            LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Cancelamento de captura de biometria: Timeout", DateTime.Now);
            MessageBox.Show("O terminal biométrico não conseguiu identificar uma biometria, tente novamente.", "Atenção", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        /// <summary>
        /// Saves the credential of the resident (the selected one, the device's owner or the one
        /// picked in cbMorador) with its group, type, serial and, for biometrics, the captured print
        /// in the chosen finger slot. The integration loop writes it to the devices.
        /// </summary>
        private void btSalvar_Click(object sender, EventArgs e)
        {
            // The owner is the given resident, then the edited device's owner, then the cbMorador
            // choice. A null SelectedValue cast to int? stays null.
            int? moradorIdLocal = moradorSelecionado?.id_local ?? dispositivo?.morador_id_local ?? (int?)cbMorador.SelectedValue;
            // Group 0 is the blank placeholder from CarregarGrupos and counts as missing.
            if (moradorIdLocal == null || cbGrupo.SelectedValue == null || (int)cbGrupo.SelectedValue == 0 || dcDispositivo.TipoDispositivo == null)
            {
                MessageBox.Show("Preencha os campos obrigatórios", "Não foi possível salvar", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            int tipo = (int)dcDispositivo.TipoDispositivo.Value;
            bool biometria = dcDispositivo.TipoDispositivo == Enumeration.TipoDispositivo.BIOMETRIA;
            // A serial is required for every non-biometric type and a counter for CONTROLE_TX. A
            // new biometric device needs a capture, while an edited one may be saved without a new
            // capture.
            if (!biometria && String.IsNullOrWhiteSpace(dcDispositivo.Serial))
            {
                MessageBox.Show("Informe o serial (número) do dispositivo", "Não foi possível salvar", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (dcDispositivo.TipoDispositivo == Enumeration.TipoDispositivo.CONTROLE_TX && String.IsNullOrWhiteSpace(dcDispositivo.Contador))
            {
                MessageBox.Show("Informe o contador do dispositivo", "Não foi possível salvar", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (biometria && dispositivo == null && biometria1 == null)
            {
                MessageBox.Show("Capture a digital", "Não foi possível salvar", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            using (IntegradorDbContext db = new IntegradorDbContext())
            {
                // First throws when the owner row is missing.
                var morador = db.Morador.First(x => x.id_local == moradorIdLocal);
                // 0 for a new device. The duplicate check excludes the row's own id_local, so
                // editing row 17 with its serial unchanged is not reported as already registered.
                int idLocalAtual = dispositivo == null ? 0 : dispositivo.id_local;
                if (!biometria && db.Dispositivo.Any(x => x.ativo && x.tipo_id == tipo && x.serial == dcDispositivo.Serial && x.id_local != idLocalAtual))
                {
                    MessageBox.Show("Dispositivo já cadastrado", "Não foi possível salvar", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // When no row matches the id, a new active row is added with insert time, the
                // logged person and the owner's condominium. Otherwise only the update time
                // changes.
                var disp = db.Dispositivo.FirstOrDefault(x => x.id_local == idLocalAtual);
                if (disp == null)
                {
                    disp = new Dispositivo { ativo = true, dt_insert = DateTime.Now, pessoa = GlobalVariables.PessoaLogada?.pessoa, condominio_id = morador.condominio_id };
                    db.Dispositivo.Add(disp);
                }
                else
                {
                    disp.dt_update = DateTime.Now;
                }

                disp.morador_id_local = morador.id_local;
                disp.morador_id = morador.morador;
                disp.unidade_id = morador.unidade_id;
                disp.tipo_id = tipo;
                disp.grupo_id = (int)cbGrupo.SelectedValue;
                disp.serial = dcDispositivo.Serial;
                disp.serial_exibicao = dcDispositivo.SerialExibicao;
                disp.serial_wiegand = dcDispositivo.SerialWiegand;
                disp.contador = dcDispositivo.Contador;
                // Only biometria1 is stored, in the slot chosen in cbDigitalNum. The other slot is
                // left untouched, so saving slot 2 keeps an existing fingerprint1.
                if (biometria && biometria1 != null)
                {
                    // Index 0 of cbDigitalNum is finger 1 (fingerprint1), index 1 finger 2.
                    disp.fingerprint_id = cbDigitalNum.SelectedIndex + 1;
                    if (disp.fingerprint_id == 2)
                    {
                        disp.fingerprint2 = biometria1.DigitalBytes;
                        disp.qualidade_fingerprint2 = biometria1.Qualidade;
                    }
                    else
                    {
                        disp.fingerprint1 = biometria1.DigitalBytes;
                        disp.qualidade_fingerprint1 = biometria1.Qualidade;
                    }
                }
                // Both inserts and updates are reset to unsynchronized.
                disp.sincronizado = false;
                db.SaveChanges();
                // Keeps the saved row so the event below receives it.
                dispositivo = disp;
            }

            // Files are archived only when a resident row was given, since SalvarArquivos builds
            // its path from it.
            if (biometria && moradorSelecionado != null)
                SalvarArquivos();

            // Listeners get the saved row, then Close runs FormClosing, which releases the readers
            // and disposes the form.
            DispositivoCadastrado?.Invoke(dispositivo);
            Close();
        }

        /// <summary>
        /// The "apagar" button of a stored print clears that finger slot of the biometric device.
        /// </summary>
        private void dgvBiometrias_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            // Only a data row's "apagar" button, confirmed with Yes, deletes anything.
            if (e.RowIndex < 0 || dgvBiometrias.Columns[e.ColumnIndex].Name != "apagar")
                return;
            if (MessageBox.Show("Apagar esta digital?", "Atenção", MessageBoxButtons.YesNo) != DialogResult.Yes)
                return;

            // The row index is valid in listaBiometrias because that list is the grid's data
            // source.
            int numero = listaBiometrias[e.RowIndex].Numero;
            using (IntegradorDbContext db = new IntegradorDbContext())
            {
                // Loads the edited row in this context, or the resident's active biometric row
                // when no device is being edited.
                var disp = dispositivo != null
                    ? db.Dispositivo.FirstOrDefault(x => x.id_local == dispositivo.id_local)
                    : db.Dispositivo.FirstOrDefault(x => x.morador_id_local == moradorSelecionado.id_local && x.tipo_id == (byte)Enumeration.TipoDispositivo.BIOMETRIA && x.ativo);
                if (disp == null)
                    return;

                // Clears that slot's template and quality and marks the row for synchronization.
                // The form's copy is refreshed so a later save sees the emptied slot.
                if (numero == 1)
                {
                    disp.fingerprint1 = null;
                    disp.qualidade_fingerprint1 = null;
                }
                else
                {
                    disp.fingerprint2 = null;
                    disp.qualidade_fingerprint2 = null;
                }
                disp.sincronizado = false;
                disp.dt_update = DateTime.Now;
                db.SaveChanges();
                if (dispositivo != null)
                    dispositivo = disp;
            }

            // Rebinds the grid, which then preselects the slot just emptied.
            CarregarBiometrias();
        }

        /// <summary>
        /// Returns the combo's selected index from any thread. Off the UI thread it re-enters
        /// itself through a blocking Invoke; it is used by ConectarDispositivo and OnTimedEvent.
        /// </summary>
        public static int ReadComboSelectedIndex(ComboBox combo)
        {
            if (combo.InvokeRequired)
                return (int)combo.Invoke((Func<int>)delegate () { return ReadComboSelectedIndex(combo); });
            else
                return combo.SelectedIndex;
        }
    }
}
