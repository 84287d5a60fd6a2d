/*
 * Enrols a fingerprint for the selected finger in a WPF user control, choosing the capture path
 * from the manufacturer set in BiometriaFabricante. Setting that property prepares the matching
 * reader SDK or controller and refreshes the reader list, and the capture button then runs
 * IniciarCapturaDigitais. Local readers are read on a BackgroundWorker (Linear, iDBio), a
 * dedicated thread (Intelbras CM351), an awaited call (Intelbras CM3410) or a task (Hikvision
 * USB). Terminal modules instead get a remote request tagged with idCapturaBiometria, whose
 * template is accepted by FinalizarCapturaBiometria or timed out by a 30-second timer. Results
 * land in biometria1 and biometria2, and the two image slots and quality bars are updated on the
 * UI thread through the Dispatcher. CancelarCaptura, CanClose and FecharLeitoresBiometria stop or
 * wait for an in-flight capture and release the readers.
 */
using ControliD;
using Integrador.Connectivity.SignalR.Client;
using Integrador.Controller;
using Integrador.Controller.ControlId;
using Integrador.Controller.Hikvision;
using Integrador.Controller.Intelbras;
using Integrador.Controller.Virdi;
using Integrador.Utility;
using Integrador.Utility.Extension;
using MiveMex.Controller;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using MiveMex.Model;
using MiveMex.Support;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using DispositivoController = Integrador.Controller.DispositivoController;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;
using Support = MiveMex.Support;

namespace Integrador
{
	/// <summary>
	/// Interaction logic for NovaBiometria.xaml
	/// </summary>
	public partial class NovaBiometria : UserControl
	{
		/// <summary>
		/// Kind of reader behind a reader entry, and IniciarCapturaDigitais picks its branch from
		/// it. MODULO asks a registered terminal for a remote capture, while CM351, CM3410 and
		/// HIK_USB are readers this control reads directly.
		/// </summary>
		public enum BiometriaLeituraDeviceTipo
		{
			MODULO = 1,
			ID_BIO = 2,
			CM351 = 3,
			HIK_USB = 4,
            CM3410 = 5
		}

		List<BiometriaItem> listaBiometrias;

		/// <summary>
		/// One entry of listBiometriaLeituraDevice. moduloId selects the terminal controller for
		/// MODULO captures, and leitoraNumero is passed to the Intelbras CT3000, MIP1000 and hub
		/// calls as the reader on that terminal.
		/// </summary>
		public class BiometriaLeituraDevice
		{
			public string nome { get; set; }
			public BiometriaLeituraDeviceTipo tipo { get; set; }
			public int moduloId { get; set; }
			public int leitoraNumero { get; set; }
		}

		class BiometriaItem
		{
			public int Numero { get; set; }
			public string NumeroNome { get; set; } //apenas para o checkbox
			public string Qualidade { get; set; }
		} 

		/// <summary>
		/// Manufacturer chosen for this enrolment. Null means nothing is configured, and
		/// ConfigurarFormBiometrias then does nothing.
		/// </summary>
		private EquipamentoFabricante? biometriaFabricante;

		public EquipamentoFabricante? BiometriaFabricante
		{
			get { return biometriaFabricante; }
			// The order matters: ConfigurarBiometria creates the Virdi controller that
			// ConfigurarFormBiometrias then uses, so swapping the two calls would reach
			// VirdiFOH02S before it exists. Every assignment reruns both calls, even when the
			// value does not change.
			set 
			{
				this.biometriaFabricante = value;
				ConfigurarBiometria();
				ConfigurarFormBiometrias();
			}
		}


		//Digital [1] = dedo minimo esquerdo...
		//esses numeros são só usados no dispositivo (linear, control id...), demomento não utilizo em 
		//outro lugar do software, ph que estão ai pois está no codigo dos fabricantes
		public int? DigitalNum { get => biometriaFabricante == EquipamentoFabricante.VIRDI ? VirdiFOH02S.fpData[0] : dedoSelecionado; 
			// For Virdi the getter reads the first entry of the controller's fpData instead of
			// dedoSelecionado. The setter stores the number and ticks its box: 1 to 5 run from the
			// left little finger to the left thumb, and 6 to 10 run from the right thumb to the
			// right little finger, the same mapping the click handlers use. Any other value, null
			// included, ticks no box.
			set 
			{
                dedoSelecionado = value;
				switch (dedoSelecionado)
				{
					case 1:
						minimo_esquerdo.IsChecked = true;
						break;
					case 2:
						anelar_esquerdo.IsChecked = true;
						break;
					case 3:
						medio_esquerdo.IsChecked = true;
						break;
					case 4:
						indicador_esquerdo.IsChecked = true;
						break;
					case 5:
						polegar_esquerdo.IsChecked = true;
						break;
					case 6:
						polegar_direito.IsChecked = true;
						break;
					case 7:
						indicador_direito.IsChecked = true;
						break;
					case 8:
						medio_direito.IsChecked = true;
						break;
					case 9:
						anelar_direito.IsChecked = true;
						break;
					case 10:
						minimo_direito.IsChecked = true;
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Set by ConfigurarBiometria according to whether the CM351 connect call threw.
		/// </summary>
		public bool intelbrasCM351Conectado = false; 
		/// <summary>
		/// Runs the CM351 DoCapture loop; a new thread is started for each capture.
		/// </summary>
		Thread captureThread;
		/// <summary>
		/// First and second reading of the same finger. LimparCapturaDigitais resets both to null,
		/// and the local capture loops keep reading until each one is non-null with quality at
		/// least BIOMETRIA_QUALIDADE_MINIMA.
		/// </summary>
		public IBiometria biometria1 { get; set; } = null;
		public IBiometria biometria2 { get; set; } = null;
		/// <summary>
		/// Created and connected in ConfigurarBiometria only when the manufacturer is Virdi; the
		/// Virdi paths depend on it having been created there.
		/// </summary>
		public VirdiFOH02SCController VirdiFOH02S;
		/// <summary>
		/// Reader entry chosen by the last Intelbras capture. The remote-request task reads this
		/// field when the task runs, not when it is started.
		/// </summary>
		public BiometriaLeituraDevice BiometriaLeituraDeviceSelecionado { get; private set; }

		//control id
		readonly private BackgroundWorker bgwCapturaDigitais = new BackgroundWorker();
		/// <summary>
		/// Read by cbLeitora.SelectedIndex. While it is null, the Control iD, Intelbras and
		/// Hikvision paths report that no reader is connected and stop.
		/// </summary>
		List<BiometriaLeituraDevice> listBiometriaLeituraDevice = null;
		/// <summary>
		/// Controllers for the Intelbras USB readers, created on demand either by
		/// ConfigurarBiometria or by IniciarCapturaDigitais.
		/// </summary>
		public IntelbrasCM351Controller intelbrassCM351 { get; set; } = null;
		public IntelbrasCM3410Controller intelbrassCM3410 { get; set; } = null;

		/// <summary>
		/// Result of CIDBio.Init in ConfigurarBiometria; it is true only for RC_OK.
		/// </summary>
		bool iDBioConectado = false;
        /// <summary>
        /// iDBio SDK handle used by the Control iD local loop. CancelarCaptura and the worker's
        /// error handler call CancelCapture on it to release a capture call that is blocking.
        /// </summary>
        public ControliD.CIDBio idbio = new ControliD.CIDBio();
		/// <summary>
		/// Selected finger, from 1 to 10. Null makes IniciarCapturaDigitais stop with a warning.
		/// </summary>
		int? dedoSelecionado = null;
		/// <summary>
		/// Id of the pending remote capture. It is drawn in [0, 100000) when a request is sent and
		/// reset to 0 once a template is accepted. FinalizarCapturaBiometria drops any template
		/// tagged with a different id.
		/// </summary>
		public long idCapturaBiometria = 0;
		/// <summary>
		/// Local id of the resident whose name is looked up for the Control iD remote-capture log
		/// lines. Because of the id_local != 0 filter, the value 0 never matches a resident.
		/// </summary>
		public int moradorIdCaptura { get; set; } = 0;
		string moradorNome = null;
		/// <summary>
		/// Milliseconds a remote capture may take before OnTimedEvent gives up on it, which is 30
		/// seconds.
		/// </summary>
		private const int CAPTURA_REMOTA_TIMEOUT = 30000;
		//Timer para prever caso componente morra na captura remota
		private System.Timers.Timer timerCapturaRemota = new System.Timers.Timer(CAPTURA_REMOTA_TIMEOUT);
		/// <summary>
		/// Linear reader controller. ConectarDispositivo sets it, and CancelarCaptura disconnects
		/// and clears it.
		/// </summary>
		public BiometriaController biometriaController;

		/// <summary>
		/// Minimum accepted quality. The local loops repeat until a reading reaches it, and
		/// CarregarQualidadeBiometria colours the bar by it.
		/// </summary>
		public readonly int BIOMETRIA_QUALIDADE_MINIMA = 50;
		/// <summary>
		/// Number of the open Linear reader, taken from cbLeitora.SelectedIndex. It is null while
		/// no reader is open, which makes IniciarCapturaDigitais connect first.
		/// </summary>
		short? dispositivoConectado = null;

		/// <summary>
		/// canClose is false only while CaptureImageAndTemplate runs, and dtUltimaCaptura records
		/// when that call began. CanClose uses both to wait for the call to end.
		/// </summary>
		DateTime? dtUltimaCaptura = null;
		bool canClose = true;

		public NovaBiometria()
		{
			// InitializeComponent has to run first, because ProcurarDispositivosLeituraBiometria
			// fills cbLeitora and the DigitalNum setter ticks a checkbox.
			InitializeComponent();
			// The worker runs the Linear and Control iD loops. Cancellation support lets
			// CancelarCaptura stop them between readings.
			bgwCapturaDigitais.DoWork += new DoWorkEventHandler(bgwCapturaDigitais_DoWork);
			bgwCapturaDigitais.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgwCapturaDigitais_RunWorkerCompleted);
			bgwCapturaDigitais.WorkerSupportsCancellation = true;

			// OnTimedEvent runs on a thread-pool thread, which is why it reads cbLeitora through
			// the Dispatcher.
			timerCapturaRemota.Elapsed += OnTimedEvent;
			idbio.SetParameter(ConfigParam.CFG_SENSOR_MODEL, "ICS"); //FEITO ESSE AJUSTE POIS NA VERSÃO ANTIGA, O METODO CaptureImage NÃO FUNCIONA (RETORNA RC_UNKNOWN)
			ProcurarDispositivosLeituraBiometria();
			// Through the setter, 7 ticks indicador_direito and selects that finger.
			DigitalNum = 7; //Polegar direito
		}

		/// <summary>
		/// Fills cbLeitora with the reader names from BiometriaController.ProcurarDispositivos and
		/// selects the first one. With no readers the combo stays empty with SelectedIndex -1,
		/// which the capture paths reject.
		/// </summary>
		private void ProcurarDispositivosLeituraBiometria()
		{
			var devices = BiometriaController.ProcurarDispositivos();

			cbLeitora.Items.Clear();

			if(devices.Count > 0)
			{
				foreach (string device in devices)
				{
					cbLeitora.Items.Add(device);

				}
				cbLeitora.SelectedIndex = 0;
			}
		}

		/// <summary>
		/// Resets the button, both templates, the quality bars and the image slots so that a new
		/// capture starts blank. It uses Dispatcher.Invoke because timer and task continuations
		/// also call it; when called from the UI thread, Invoke runs the delegate at once.
		/// </summary>
		public void LimparCapturaDigitais()
		{
			Application.Current.Dispatcher.Invoke((Action)(() => 
			{
				btIniciarCaptura.Content = "Iniciar captura";
				btIniciarCaptura.IsEnabled = true;
			}));
			biometria1 = null;
			biometria2 = null;


			Application.Current.Dispatcher.Invoke((Action)(() =>
			{
				pbQualidadeDigital1.Value = 0;
				pbQualidadeDigital2.Value = 0;
				imDigital1.Visibility = Visibility.Hidden;
				imDigital2.Visibility = Visibility.Hidden;
				gifAguarde1.Visibility = Visibility.Hidden;
				gifAguarde2.Visibility = Visibility.Hidden;
				tbDigital1.Visibility = Visibility.Visible;
				tbDigital2.Visibility = Visibility.Visible;
			}));
		}

		/// <summary>
		/// Starts a capture for the selected finger by manufacturer. Control iD and Linear use the
		/// worker, or a remote request for a Control iD module. Intelbras uses a remote request or
		/// a USB reader, Virdi enrols through its SDK, and Hikvision uses a remote request or its
		/// USB reader. Being async void, it is not awaited by the click handler; only the CM3410
		/// branch awaits anything.
		/// </summary>
		public async void IniciarCapturaDigitais()
		{

            if (!dedoSelecionado.HasValue)
            {
				MessageBoxPersonalizada.Show(GlobalVariables.MainWindow, "Selecione um dedo para realizar a leitura", "Atenção", "warning", "OK");
                 return;
            }

			// Clearing first drops the template from any earlier attempt, so a failed attempt
			// cannot leave an old reading in biometria1.
			LimparCapturaDigitais();
			
			this.btIniciarCaptura.Content = "Reiniciar captura";
			this.imgSucesso.Visibility = Visibility.Hidden;
			this.tbDigital1.Visibility = Visibility.Hidden;
			this.gifAguarde1.Visibility = Visibility.Visible;
			
			// The button stays disabled until the chosen path ends; the validation returns below
			// that show a message turn it back on.
			this.btIniciarCaptura.IsEnabled = false;

			// Finger number sent with remote requests. It is fixed at 1 and does not come from
			// dedoSelecionado.
			var numDigital = 1;

			if (biometriaFabricante == EquipamentoFabricante.CONTROL_ID ||
				biometriaFabricante == EquipamentoFabricante.LINEAR)
			{
					// Linear skips this check and reaches its reader by combo index in
					// ConectarDispositivo.
					if (biometriaFabricante == EquipamentoFabricante.CONTROL_ID && listBiometriaLeituraDevice == null)
					{
						Support.LogManager.Add(null, LogTipo.INTEGRACAO, "Não há leitoras conectadas no momento");

						MessageBoxPersonalizada.Show(GlobalVariables.MainWindow, "Não há leitoras conectadas no momento", "Erro", "error", "OK");
						this.btIniciarCaptura.IsEnabled = true;
						return;

					}

					if (cbLeitora.SelectedIndex == -1)
					{
						MessageBoxPersonalizada.Show(GlobalVariables.MainWindow, "Selecione a leitora", "Erro", "error", "OK");
						this.btIniciarCaptura.IsEnabled = true;
						return;
					}

						// Stays null for Linear, so the module branch below is skipped and Linear
						// falls through to the worker.
						BiometriaLeituraDevice biometriaSelecionada = null;

					if (biometriaFabricante == EquipamentoFabricante.CONTROL_ID) {
                        biometriaSelecionada = listBiometriaLeituraDevice.ElementAt(this.cbLeitora.SelectedIndex);
                    } 

					

					// A Control iD module entry means the finger is placed on a networked
					// terminal. The request goes out on a background task and the reply is handled
					// by FinalizarCapturaBiometria.
					if (biometriaSelecionada != null && biometriaFabricante == EquipamentoFabricante.CONTROL_ID && biometriaSelecionada.tipo == BiometriaLeituraDeviceTipo.MODULO)
					{
						conjBio1.Visibility = Visibility.Hidden;
						conjBio2.Visibility = Visibility.Hidden;
						gifAguardeGrande.Visibility = Visibility.Visible;

						// A fresh id tags this request. For example, if it draws 4821, a late
						// template still tagged with an earlier id 1377 is logged and discarded.
						idCapturaBiometria = new Random().Next(100000);
						Task.Factory.StartNew(() =>
							{
								// With Conectar_equipamentos set, the local Control iD controller
								// for the module sends the request; otherwise the request goes
								// through the hub client. Nothing reads the task's return value.
								if (GlobalVariables.Conectar_equipamentos)
								{
									//chama a lib da control id
									if (!GlobalVariables.ControlIdAtiva())
									{
										Support.LogManager.Add(null, LogTipo.INTEGRACAO, "Não há terminais control id ativos no sistema");

										return null;
									}

									// The module is checked first so that FirstOrDefault below
									// finds a controller to call.
									if (!GlobalVariables.listControlIdController.Any(x => x.GetControladoraControlId().ModuloId == biometriaSelecionada.moduloId))
									{
										Support.LogManager.Add(null, LogTipo.INTEGRACAO, "Terminal selecionado não está ativo no sistema");
										return null;
									}

									GlobalVariables.listControlIdController
										.FirstOrDefault(x => x.GetControladoraControlId().ModuloId == biometriaSelecionada.moduloId)
										.RemoteCaptureFingerprint(idCapturaBiometria);

									return null;
								}
								else
								{
									return HubClientController.CapturarBiometria(ModuloTipo.ControlId, biometriaSelecionada.moduloId, numDigital, idCapturaBiometria);
								}
							}).DoNotAwait();

						
						// The resident's name only feeds the log lines here and in
						// FinalizarCapturaBiometria.
						using (IntegradorDbContext context = new IntegradorDbContext())
						{
							moradorNome = context.Morador.Where(x => x.id_local == moradorIdCaptura && x.id_local != 0).Select(x => x.pessoa.nome).FirstOrDefault();
							Support.LogManager.Add(null, LogTipo.INTEGRACAO, $"Captura de digital, status: enviado captura de digital para morador {moradorNome}, id da captura {idCapturaBiometria}, cadastro por {GlobalVariables.PessoaLogada?.nome}");
						}

						// Starts the 30-second countdown. FinalizarCapturaBiometria stops it on a
						// matching template; otherwise OnTimedEvent cancels the capture.
						timerCapturaRemota.Enabled = true;

						Task.Delay(50).Wait();
						return;
					}
	
				// Linear opens the reader at the combo index on first use. If that fails,
				// dispositivoConectado stays null and the worker returns without reading.
				if (biometriaFabricante == EquipamentoFabricante.LINEAR && dispositivoConectado == null)
				{
					ConectarDispositivo();
				}

				// A worker still winding down after CancelarCaptura gets one second to finish. If
				// it is still busy after that, no new run starts.
				if (bgwCapturaDigitais.IsBusy && bgwCapturaDigitais.CancellationPending)
				{
					Thread.Sleep(1000);
				}

				if (!bgwCapturaDigitais.IsBusy)
				{
					bgwCapturaDigitais.RunWorkerAsync();
				}
			}
			else if (biometriaFabricante == EquipamentoFabricante.INTELBRAS_CM351)
			{
				// For Intelbras the reader list is needed for every reader kind, because the
				// entry's type chooses between module, CM351 and CM3410.
				if (listBiometriaLeituraDevice == null)
				{
					Support.LogManager.Add(null, LogTipo.INTEGRACAO, "Não há leitoras conectadas no momento");

					MessageBoxPersonalizada.Show(GlobalVariables.MainWindow, "Não há leitoras conectadas no momento", "Erro", "error", "OK");
					this.btIniciarCaptura.IsEnabled = true;
					return;

				}
				else if (cbLeitora.SelectedIndex == -1)
				{
					MessageBoxPersonalizada.Show(GlobalVariables.MainWindow, "Selecione a leitora", "Erro", "error", "OK");
					this.btIniciarCaptura.IsEnabled = true;
					return;
				}


				// Kept in the field rather than a local so that the remote task can read it when
				// it runs.
				BiometriaLeituraDeviceSelecionado = listBiometriaLeituraDevice.ElementAt(this.cbLeitora.SelectedIndex);

				if (BiometriaLeituraDeviceSelecionado != null)
				{
					if (biometriaFabricante == EquipamentoFabricante.INTELBRAS_CM351 && BiometriaLeituraDeviceSelecionado.tipo == BiometriaLeituraDeviceTipo.MODULO)
					{
						conjBio1.Visibility = Visibility.Hidden;
						conjBio2.Visibility = Visibility.Hidden;
						gifAguardeGrande.Visibility = Visibility.Visible;

						// The id stays under 100000, so the (int) casts in the Intelbras calls
						// keep its value.
						idCapturaBiometria = new Random().Next(100000);
						Task.Factory.StartNew(() =>
						{
							// Terminals are tried as facial, then CT3000, then MIP1000, and the
							// first kind with a controller for the module gets the request.
							// terminalAtivo checks all three first, so a module found nowhere is
							// only logged.
							if (GlobalVariables.Conectar_equipamentos)
							{
								//chama a lib da intelbras
								if (!GlobalVariables.IntelbrasFacialAtivo() && !GlobalVariables.IntelbrasCt3000Ativo() && !GlobalVariables.IntelbrasMip1000Ativo())
								{
									Support.LogManager.Add(null, LogTipo.INTEGRACAO, "Não há terminais intelbras ativos no sistema");
									return;
								}

								bool terminalAtivo =
									(GlobalVariables.listIntelbrasFacialController != null && GlobalVariables.listIntelbrasFacialController.Any(x => x?.GetFacial()?.ModuloId == BiometriaLeituraDeviceSelecionado.moduloId)) ||
									(GlobalVariables.listIntelbrasCt3000Controller != null && GlobalVariables.listIntelbrasCt3000Controller.Any(x => x.GetIntelbrasCt3000().ModuloId == BiometriaLeituraDeviceSelecionado.moduloId)) ||
									(GlobalVariables.listIntelbrasMip1000Controller != null && GlobalVariables.listIntelbrasMip1000Controller.Any(x => x?.GetMip1000()?.ModuloId == BiometriaLeituraDeviceSelecionado.moduloId));

								if (!terminalAtivo)
								{
									Support.LogManager.Add(null, LogTipo.INTEGRACAO, "Terminal selecionado não está ativo no sistema");
									return;
								}

								if(GlobalVariables.listIntelbrasFacialController != null)
                                {
									if(GlobalVariables.listIntelbrasFacialController.Any(x => x.GetFacial().ModuloId == BiometriaLeituraDeviceSelecionado.moduloId))
                                    {
										GlobalVariables.listIntelbrasFacialController.FirstOrDefault(x => x.GetFacial().ModuloId == BiometriaLeituraDeviceSelecionado.moduloId).RemoteBioCapture((int)idCapturaBiometria);
										return;
                                    }
                                }
								if (GlobalVariables.listIntelbrasCt3000Controller != null)
								{	
									if(GlobalVariables.listIntelbrasCt3000Controller.Any(x => x.GetIntelbrasCt3000().ModuloId == BiometriaLeituraDeviceSelecionado.moduloId))
                                    {
										GlobalVariables.listIntelbrasCt3000Controller.FirstOrDefault(x => x.GetIntelbrasCt3000().ModuloId == BiometriaLeituraDeviceSelecionado.moduloId).CapturarBiometriaRemota(idCapturaBiometria, BiometriaLeituraDeviceSelecionado.leitoraNumero);
										return;
                                    }
								}
								if (GlobalVariables.listIntelbrasMip1000Controller != null)
								{
									
									if (GlobalVariables.listIntelbrasMip1000Controller.Any(x => x.GetMip1000().ModuloId == BiometriaLeituraDeviceSelecionado.moduloId))
                                    {
										// MIP1000 reads through the shared
										// DispositivoController.waitManager, which is passed by
										// ref.
										GlobalVariables.listIntelbrasMip1000Controller.FirstOrDefault(x => x.GetMip1000().ModuloId == BiometriaLeituraDeviceSelecionado.moduloId).LerTemplateBiometrico(ref DispositivoController.waitManager, BiometriaLeituraDeviceSelecionado.leitoraNumero, (int)idCapturaBiometria);

										return;
                                    }
								}
							}
							else
							{
								// Through the hub, the module type comes from the Modulo table. If
								// no row matches, nothing is sent and the capture ends by timeout.
								using (IntegradorDbContext context = new IntegradorDbContext())
								{
									var moduloSelecionado = context.Modulo.FirstOrDefault(x => x.modulo == BiometriaLeituraDeviceSelecionado.moduloId);
									if (moduloSelecionado != null)
									{
										HubClientController.CapturarBiometria((ModuloTipo)moduloSelecionado.modulo_tipo_id.Value, BiometriaLeituraDeviceSelecionado.moduloId, numDigital, idCapturaBiometria);
									}
								}
							}
						}).DoNotAwait();
						// The timer starts even when the task sends nothing, so a missing terminal
						// still ends in the timeout message.
						timerCapturaRemota.Enabled = true;

						Task.Delay(50).Wait();
						return;
					}
				}
					

				// The CM351 controller is connected once and reused. Each capture re-initialises
				// it and runs DoCapture on a background thread, and its readings arrive through
				// BiometriaIntelbrasCapturada.
				if (BiometriaLeituraDeviceSelecionado != null && BiometriaLeituraDeviceSelecionado.tipo == BiometriaLeituraDeviceTipo.CM351)
				{
					//chama leitora versao antiga
					if (intelbrassCM351 == null)
					{
						intelbrassCM351 = new IntelbrasCM351Controller();
						intelbrassCM351.BiometriaCapturada += new BiometriaCapturada(BiometriaIntelbrasCapturada);
						intelbrassCM351.Conecta();
					}

					intelbrassCM351.InicializaCaptura();
					captureThread = new Thread(intelbrassCM351.DoCapture);
					captureThread.IsBackground = true;
					captureThread.Start();

                }
                else
                {
					if (BiometriaLeituraDeviceSelecionado != null && BiometriaLeituraDeviceSelecionado.tipo == BiometriaLeituraDeviceTipo.CM3410)
					{
						// Integração CM3410
						// CapturarBiometriaAsync closes and disposes the reader when it ends, so a
						// closed one is replaced by a new instance for the next capture.
						if (intelbrassCM3410 == null || !intelbrassCM3410.conectado)
						{
							intelbrassCM3410 = new IntelbrasCM3410Controller();
							intelbrassCM3410.ProgressoCaptura += (sender, e) =>
								 {
									 GlobalVariables.MainWindow?.novoDispositivo?.CarregarMsgTela(false, e.Mensagem);
								 };
						}

						// Awaited on the UI thread's context, so the code after it runs back on
						// the UI thread and the Dispatcher calls there run at once.
						var result = await intelbrassCM3410.CapturarBiometriaAsync();

						// A null result or a blank base64 template counts as a failed reading. The
						// form is cleared and the panels are restored for another attempt.
						if (result == null || string.IsNullOrWhiteSpace(result.TemplateBase64))
						{
							LimparCapturaDigitais();
							Application.Current.Dispatcher.Invoke((Action)(() =>
							{
								this.conjBio1.Visibility = Visibility.Visible;
								this.conjBio2.Visibility = Visibility.Visible;
								this.gifAguardeGrande.Visibility = Visibility.Hidden;
								this.btIniciarCaptura.Content = "Reiniciar captura";
								this.btIniciarCaptura.IsEnabled = true;
							}));
							MessageBoxPersonalizada.Show(GlobalVariables.MainWindow, "O terminal biométrico não conseguiu identificar uma biometria, tente novamente.", "Atenção", "warning", "OK");
						}
						else
						{
							// Only biometria1 is set on this path. The score is truncated to int
							// and also fills the first quality bar.
							biometria1 = new BiometriaHikvision(null, null, result.TemplateBytes, (int)result.Score);

							Application.Current.Dispatcher.Invoke((Action)(() =>
							{
								CarregarQualidadeBiometria(ref pbQualidadeDigital1, (int)result.Score);

								this.gifAguardeGrande.Visibility = Visibility.Hidden;
								this.gifAguarde1.Visibility = Visibility.Hidden;
								this.conjBio1.Visibility = Visibility.Hidden;
								this.conjBio2.Visibility = Visibility.Hidden;
								this.imgSucesso.Visibility = Visibility.Visible;
								this.btIniciarCaptura.IsEnabled = true;
								this.btIniciarCaptura.Content = "Reiniciar captura";

								if (result.TemplateBytes != null)
								{
									// The 810-byte template holds no image: a failed decode leaves
									// the image unset instead of escaping Invoke.
									try
									{
										using (var ms = new MemoryStream(result.TemplateBytes))
										{
											var bitmap = new BitmapImage();
											bitmap.BeginInit();
											bitmap.CacheOption = BitmapCacheOption.OnLoad;
											bitmap.StreamSource = ms;
											bitmap.EndInit();
											bitmap.Freeze();
											this.imDigital1.Source = bitmap;
										}
									}
									catch (Exception)
									{
									}
								}
							}));
						}
					}
				}

				
			}
			else if (biometriaFabricante == EquipamentoFabricante.VIRDI)
			{
				// Virdi enrols synchronously through its SDK with one finger. On ErrorCode 0 the
				// enrolled FIR text is kept on the controller, and the device is closed in either
				// case.
				VirdiFOH02S.ucBioBSP.MaxFingersForEnroll = 1;
				VirdiFOH02S.extraction.Enroll("1004", VirdiFOH02S.szTextEnrolledFIR);

				if (VirdiFOH02S.ucBioBSP.ErrorCode != 0)
				{
					MessageBoxPersonalizada.Show(GlobalVariables.MainWindow, "Erro: " + VirdiFOH02S.ucBioBSP.ErrorCode.ToString(), "Erro", "error", "OK");
				}
				else if (VirdiFOH02S.ucBioBSP.ErrorCode == 0)
				{
					VirdiFOH02S.szTextEnrolledFIR = VirdiFOH02S.extraction.TextFIR;
				}
				VirdiFOH02S.device.Close(255);
			}
			else if (biometriaFabricante == EquipamentoFabricante.HIKVISION)
			{
				if (listBiometriaLeituraDevice == null)
				{
					Support.LogManager.Add(null, LogTipo.INTEGRACAO, "Não há leitoras conectadas no momento");
					return;

				}
				else if (cbLeitora.SelectedIndex == -1)
				{
					MessageBoxPersonalizada.Show(GlobalVariables.MainWindow, "Selecione a leitora", "Erro", "error", "OK");
					this.btIniciarCaptura.IsEnabled = true;
					return;
				}

				// The entry is picked by combo index; its type then chooses between a terminal
				// request and the USB reader.
				var biometriaSelecionada = listBiometriaLeituraDevice.ElementAt(this.cbLeitora.SelectedIndex);

				// The large wait indicator replaces both image panels until the continuation
				// restores or hides them.
				conjBio1.Visibility = Visibility.Hidden;
				conjBio2.Visibility = Visibility.Hidden;
				gifAguardeGrande.Visibility = Visibility.Visible;

				if (biometriaSelecionada != null)
				{
					if (biometriaFabricante == EquipamentoFabricante.HIKVISION && biometriaSelecionada.tipo == BiometriaLeituraDeviceTipo.MODULO)
					{
						// The module capture returns a base64 template. It comes directly from the
						// local Hikvision controller when Conectar_equipamentos is set, or through
						// the hub with capture id 0.
						Task.Factory.StartNew(() =>
						{
							if (GlobalVariables.Conectar_equipamentos)
							{
								//chama a lib da hv
								if (!GlobalVariables.HikvisionFacialAtivo())
								{
									Support.LogManager.Add(null, LogTipo.INTEGRACAO, "Não há terminais hikvision ativos no sistema");

									return null;
								}

								if (!GlobalVariables.listHikvisionFacialController.Any(x => x.GetFacial().ModuloId == biometriaSelecionada.moduloId))
								{
									Support.LogManager.Add(null, LogTipo.INTEGRACAO, "Terminal selecionado não está ativo no sistema");
									return null;
								}

								return GlobalVariables.listHikvisionFacialController.FirstOrDefault(x => x.GetFacial().ModuloId == biometriaSelecionada.moduloId).CapturarDigital(numDigital);
							}
							else
							{
								return HubClientController.CapturarBiometria(ModuloTipo.Hikivision, biometriaSelecionada.moduloId, numDigital, 0);
							}
						})
							.ContinueWith(x =>
							{
								// The continuation runs on the context captured when the capture
								// started, which is the UI thread when it was started from the
								// click. A blank result is treated as a timeout; otherwise the
								// same template is decoded into both biometria1 and biometria2
								// with no quality value.
								if (string.IsNullOrWhiteSpace(x.Result))
								{
									LimparCapturaDigitais();
									Application.Current.Dispatcher.Invoke((Action)(() =>
									{
										conjBio1.Visibility = Visibility.Visible;
										conjBio2.Visibility = Visibility.Visible;
										gifAguardeGrande.Visibility = Visibility.Hidden;
									}));
									Support.LogManager.Add(null, LogTipo.INTEGRACAO, "Cancelamento de captura de biometria: Timeout", DateTime.Now);
									MessageBoxPersonalizada.Show(GlobalVariables.MainWindow, "O terminal biométrico não conseguiu identificar uma biometria, tente novamente.", "Atenção", "warning", "OK");
									return;
								}

								Application.Current.Dispatcher.Invoke((Action)(() =>
								{
									gifAguardeGrande.Visibility = Visibility.Hidden;
									imgSucesso.Visibility = Visibility.Visible;
									tbDigital2.Visibility = Visibility.Hidden;
									btIniciarCaptura.IsEnabled = true;
								}));

								biometria1 = new BiometriaHikvision(null, null, Convert.FromBase64String(x.Result), null);
								biometria2 = new BiometriaHikvision(null, null, Convert.FromBase64String(x.Result), null);
								this.btIniciarCaptura.Content = "Reiniciar captura";
								this.btIniciarCaptura.IsEnabled = true;
							},TaskScheduler.FromCurrentSynchronizationContext() )
							.DoNotAwait();
						Task.Delay(50).Wait();
						return;
					}
				}
				
				// The Hikvision USB task sets up collection, reads the template and returns it as
				// an anonymous object together with the last quality and BMP image. Any exception
				// or blank template gives null, and fp is disposed in every case, early returns
				// included.
				if(biometriaSelecionada != null && biometriaSelecionada.tipo == BiometriaLeituraDeviceTipo.HIK_USB)
                {
					Task.Factory.StartNew(() => 
					{
						// The two callbacks pass intermediate images and quality to the form while
						// the capture runs.
						var fp = new FingerPrintUsbController(AtualizarImagemHikUsb, AtualizarQualidadeHikUsb);
						try
						{
							// Ajusta gain para evitar imagens escuras/claras e tenta 15 s (suficiente para posicionar o dedo)
							if (!fp.SetUpColetaDigital(timeoutSegundos: 15, vezesColeta: 3))
								return null;

							var template = fp.ColetarDigital();
							if (string.IsNullOrWhiteSpace(template))
								return null;

							return new
							{
								TemplateBase64 = template,
								Qualidade = fp.GetUltimaQualidade(),
								ImagemBmp = fp.GetUltimaImagemBmp()
							};
						}
						catch
						{
							return null;
						}
						finally
						{
							fp.Dispose();
						}
					})
					.ContinueWith(x =>
					{
						// Failure handling matches the module path. On success the decoded
						// template goes into both slots with the reader's quality, and the BMP, if
						// any, is shown in the first image.
						if (x.Result == null || string.IsNullOrWhiteSpace(x.Result.TemplateBase64))
						{
							LimparCapturaDigitais();
							Application.Current.Dispatcher.Invoke((Action)(() =>
							{
								conjBio1.Visibility = Visibility.Visible;
								conjBio2.Visibility = Visibility.Visible;
								gifAguardeGrande.Visibility = Visibility.Hidden;
							}));
							Support.LogManager.Add(null, LogTipo.INTEGRACAO, "Cancelamento de captura de biometria: Timeout", DateTime.Now);
							MessageBoxPersonalizada.Show(GlobalVariables.MainWindow, "O terminal biométrico não conseguiu identificar uma biometria, tente novamente.", "Atenção", "warning", "OK");
							return;
						}

						var templateBytes = Convert.FromBase64String(x.Result.TemplateBase64);

						biometria1 = new BiometriaHikvision(null, null, templateBytes, x.Result.Qualidade);
						biometria2 = new BiometriaHikvision(null, null, templateBytes, x.Result.Qualidade);

						Application.Current.Dispatcher.Invoke((Action)(() =>
						{
							CarregarQualidadeBiometria(ref pbQualidadeDigital1, x.Result.Qualidade);
							this.gifAguardeGrande.Visibility = Visibility.Hidden;
							this.gifAguarde1.Visibility = Visibility.Hidden;
							this.conjBio1.Visibility = Visibility.Hidden;
							this.conjBio2.Visibility = Visibility.Hidden;
							this.imgSucesso.Visibility = Visibility.Visible;
							this.btIniciarCaptura.IsEnabled = true;
							this.btIniciarCaptura.Content = "Reiniciar captura";

							if (x.Result.ImagemBmp != null)
							{
								using (var ms = new MemoryStream(x.Result.ImagemBmp))
								{
									var bitmap = new BitmapImage();
									bitmap.BeginInit();
									// OnLoad copies the pixels during EndInit, so the stream can
									// be disposed afterwards, and Freeze makes the image usable
									// from any thread.
									bitmap.CacheOption = BitmapCacheOption.OnLoad;
									bitmap.StreamSource = ms;
									bitmap.EndInit();
									bitmap.Freeze();
									this.imDigital1.Source = bitmap;
								}
							}
						}));
					}, TaskScheduler.FromCurrentSynchronizationContext())
					.DoNotAwait();
					return;
				}
			}
		}

		
		/// <summary>
		/// Callback from the Intelbras controllers: reading 1 fills the first slot and starts the
		/// spinner for the second, and any other number fills the second slot. Dispatcher.Invoke
		/// blocks until the UI has converted the bitmap, which is why the bitmap can be disposed at
		/// the end; with BeginInvoke the conversion could meet a disposed bitmap.
		/// </summary>
		void BiometriaIntelbrasCapturada(System.Drawing.Bitmap digitalFoto, int numBiometria)
		{
			if (numBiometria == 1)
			{
				Application.Current.Dispatcher.Invoke((Action)(() =>
				{

					tbDigital1.Visibility = Visibility.Hidden;
					gifAguarde1.Visibility = Visibility.Hidden;
					imDigital1.Visibility = Visibility.Visible;
					imDigital1.Source = digitalFoto.ToImageSource(ImageFormat.Bmp);

					tbDigital2.Visibility = Visibility.Hidden;
					gifAguarde2.Visibility = Visibility.Visible;
				}));
			}
			else
			{
				Application.Current.Dispatcher.Invoke((Action)(() =>
				{
					tbDigital2.Visibility = Visibility.Hidden;
					gifAguarde1.Visibility = Visibility.Hidden;
					gifAguarde2.Visibility = Visibility.Hidden;
					imDigital2.Visibility = Visibility.Visible;
					imDigital2.Source = digitalFoto.ToImageSource(ImageFormat.Bmp);

				}));
			}
			digitalFoto.Dispose();
		}

		/// <summary>
		/// Opens the Linear reader whose number is the combo index, so SelectedIndex 1 opens device
		/// 1. On failure both the controller and the device number are cleared, so the next capture
		/// tries to connect again.
		/// </summary>
		void ConectarDispositivo()
		{
			biometriaController = new BiometriaController();

			short? numDeviceOpened = 0;

			numDeviceOpened = (short)cbLeitora.SelectedIndex;

			if (biometriaController.ConectarDispositivo(numDeviceOpened.Value))
			{
				dispositivoConectado = numDeviceOpened;
				return;
			}
			biometriaController = null;
			dispositivoConectado = null;
			MessageBoxPersonalizada.Show(GlobalVariables.MainWindow, $"Não foi possível fazer uma conexão com o leitor biométrico.", "Erro", "error", "OK");
		}

		/// <summary>
		/// The attribute lets the catch below receive corrupted-state exceptions, such as access
		/// violations, on .NET Framework.
		/// </summary>
		[HandleProcessCorruptedStateExceptions]
		private void bgwCapturaDigitais_DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				LogManager.Add(null, LogTipo.INTEGRACAO, "Iniciando captura de digitais para equipmaneto de fabricante " + biometriaFabricante.ToString());
				// The Linear flow turns the LED on and reads until the first reading passes the
				// quality check. It then reads raw images until CompararDigitais returns false
				// against the first template, and reads again until the second reading passes,
				// before turning the LED off. Each pass checks CancellationPending first and
				// sleeps 50 ms.
				if (biometriaFabricante == EquipamentoFabricante.LINEAR)
				{
					LogManager.Add(null, LogTipo.INTEGRACAO, "Capturando digitais Linear");
					if (dispositivoConectado == null)
					{
						return;
					}
					OA99_PLUS_DEMO.Win32.AvzOpenLED(dispositivoConectado.Value);
					while (biometria1 == null || biometria1.Qualidade.GetValueOrDefault() < BIOMETRIA_QUALIDADE_MINIMA)
					{
						if (bgwCapturaDigitais.CancellationPending)
						{
							e.Cancel = true;
							return;
						}
						Thread.Sleep(50);
						// The first reading runs inside Dispatcher.Invoke, so the capture call
						// itself executes on the UI thread.
						Application.Current.Dispatcher.Invoke((Action)(() => 
						{
							biometria1 = biometriaController.CapturarDigital(GlobalVariables.BIOMETRIA_TEMP_PATH_DIGITAL1, 1);

							tbDigital1.Visibility = Visibility.Hidden;
							gifAguarde1.Visibility = Visibility.Hidden;
							imDigital1.Visibility = Visibility.Visible;

							tbDigital2.Visibility = Visibility.Hidden;
							gifAguarde2.Visibility = Visibility.Visible;
							imDigital1.Source = biometria1.DigitalImage.ToImageSource(ImageFormat.Bmp);
						}));

						Application.Current.Dispatcher.Invoke((Action)(() => {
							CarregarQualidadeBiometria(ref pbQualidadeDigital1, biometria1.Qualidade.GetValueOrDefault());
						}));
					}

					byte[] image2array = null;
					// gpImage is cloned so that the copy compared on the next pass does not change
					// when later captures write into that shared buffer.
					while (image2array == null || biometriaController.CompararDigitais(biometria1.DigitalBytes, image2array))
					{
						if (bgwCapturaDigitais.CancellationPending)
						{
							e.Cancel = true;
							return;
						}
						Thread.Sleep(50);

						biometriaController.CapturarDigital();
						image2array = (byte[])OA99_PLUS_DEMO.Win32.gpImage.Clone();
					}

					// Here the capture call runs on the worker thread, and only the UI updates are
					// dispatched.
					while (biometria2 == null || biometria2.Qualidade.GetValueOrDefault() < BIOMETRIA_QUALIDADE_MINIMA)
					{
						if (bgwCapturaDigitais.CancellationPending)
						{
							e.Cancel = true;
							return;
						}
						Thread.Sleep(50);
						biometria2 = biometriaController.CapturarDigital(GlobalVariables.BIOMETRIA_TEMP_PATH_DIGITAL2, 2);

						Application.Current.Dispatcher.Invoke((Action)(() =>
						{ 

							imDigital2.Visibility = Visibility.Visible;

							tbDigital2.Visibility = Visibility.Hidden;
							gifAguarde2.Visibility = Visibility.Hidden;

							imDigital2.Source = biometria2.DigitalImage.ToImageSource(ImageFormat.Bmp);
						}));

						Application.Current.Dispatcher.Invoke((Action)(() =>
						{ 
							CarregarQualidadeBiometria(ref this.pbQualidadeDigital2, biometria2.Qualidade.GetValueOrDefault());
						}));
					}

					OA99_PLUS_DEMO.Win32.AvzCloseLED(dispositivoConectado.Value);
				}
				else if (biometriaFabricante == EquipamentoFabricante.CONTROL_ID)
				{
					LogManager.Add(null, LogTipo.INTEGRACAO, "Capturando digitais ControlId");
					// Each pass captures with the iDBio SDK and moves to the next pass on any
					// non-OK code, then builds the template one of three ways. A reading below 50
					// is replaced on the next pass: quality 42 repeats the loop with the bar in
					// the low colour, and quality 67 ends it.
					while (biometria1 == null || biometria1.Qualidade.GetValueOrDefault() < BIOMETRIA_QUALIDADE_MINIMA)
					{
						if (bgwCapturaDigitais.CancellationPending)
						{
							LogManager.Add(null, LogTipo.INTEGRACAO, "Captura de digitais cancelada");
							idbio.CancelCapture();
							e.Cancel = true;
							return;
						}
						Thread.Sleep(50);


						// canClose and the timestamp bracket the blocking SDK call for CanClose.
						canClose = false;
						dtUltimaCaptura = DateTime.Now;
						LogManager.Add(null, LogTipo.INTEGRACAO, "Captura de digitais Iniciada no IDBIO"); 
						var capturaDigitaisCode = idbio.CaptureImageAndTemplate(out string template, out byte[] image, out uint width, out uint height, out int quality);
						LogManager.Add(null, LogTipo.INTEGRACAO, "Captura de digitais FINALIZADA, RETORNO : " + capturaDigitaisCode.ToString());
						canClose = true;

						if (capturaDigitaisCode != RetCode.RC_OK)
						{
							LogManager.Add(null, LogTipo.INTEGRACAO, "Captura de digitais - Falha ao capturar digitais: " + capturaDigitaisCode.ToString());
							continue;
						}

						using (IntegradorDbContext context = new IntegradorDbContext())
						{
							// In online mode, the template is extracted with Fenlaza, locally
							// or through the hub. In offline mode, the template and quality from
							// the iDBio SDK are used.
							if ((GlobalVariables.Conectar_equipamentos && GlobalVariables.ControlIdBiometriaOnline()) ||
							  context.Modulo.Any(x => x.ativo && x.condominio_id == GlobalVariables.ID_CONDOMINIO && x.modulo_tipo_id == (int)ModuloTipo.ControlId && x.validacao_online == true))
							{
								if (GlobalVariables.Conectar_equipamentos)
								{
									LogManager.Add(null, LogTipo.INTEGRACAO, "Captura de digitais - Modo online");
									// Fenlaza extracts its own template from the raw image and
									// rates it, and that rating, not the SDK's quality, decides
									// whether the loop ends.
									var rawData = FenlazaIDKitController.GetTemplate(image, (int)width, (int)height);
									int qtdQualidade = FenlazaIDKitController.GetTemplateQuality(rawData);
									biometria1 = new BiometriaControlId(image, ImageUtils.ImageBufferToBitmap(image, width, height), rawData, qtdQualidade);
								}
								else
								{
									biometria1 = HubClientController.GetTemplateControlId(image, width, height);
								}

							}
							else
							{
								LogManager.Add(null, LogTipo.INTEGRACAO, "Captura de digitais - Modo offline");
								biometria1 = new BiometriaControlId(image, ImageUtils.ImageBufferToBitmap(image, width, height), Convert.FromBase64String(template), quality);
							}
						}

						// The image is written to the temp path on every pass that gets a
						// template, replacing the previous file.
						SalvarImagem(GlobalVariables.BIOMETRIA_TEMP_PATH_DIGITAL1, biometria1.DigitalImage);

						Application.Current.Dispatcher.Invoke((Action)(() =>
						{
							tbDigital1.Visibility = Visibility.Hidden;
							gifAguarde1.Visibility = Visibility.Hidden;
							imDigital1.Visibility = Visibility.Visible;
							imDigital1.Source = biometria1.DigitalImage.ToImageSource(ImageFormat.Bmp);
							tbDigital2.Visibility = Visibility.Hidden;
							gifAguarde2.Visibility = Visibility.Visible;
						}));



						Application.Current.Dispatcher.Invoke((Action)(() =>
						{
							CarregarQualidadeBiometria(ref this.pbQualidadeDigital1, biometria1.Qualidade.GetValueOrDefault());
						}));
					}

					// The second reading follows the same steps without the log lines, and the
					// same quality rule decides when it ends.
					while (biometria2 == null || biometria2.Qualidade.GetValueOrDefault() < BIOMETRIA_QUALIDADE_MINIMA)
					{
						if (bgwCapturaDigitais.CancellationPending)
						{
							idbio.CancelCapture();
							e.Cancel = true;
							return;
						}
						Thread.Sleep(50);

						canClose = false;
						dtUltimaCaptura = DateTime.Now;

						var capturaDigitaisCode = idbio.CaptureImageAndTemplate(out string template, out byte[] image, out uint width, out uint height, out int quality);
						canClose = true;

						if (capturaDigitaisCode != RetCode.RC_OK)
						{
							continue;
						}

						using (IntegradorDbContext context = new IntegradorDbContext())
						{
							if ((GlobalVariables.Conectar_equipamentos && GlobalVariables.ControlIdBiometriaOnline()) ||
								context.Modulo.Any(x => x.ativo && x.condominio_id == GlobalVariables.ID_CONDOMINIO && x.modulo_tipo_id == (int)ModuloTipo.ControlId && x.validacao_online == true))
							{
								if (GlobalVariables.Conectar_equipamentos)
								{
									var rawData = FenlazaIDKitController.GetTemplate(image, (int)width, (int)height);
									int qtdQualidade = FenlazaIDKitController.GetTemplateQuality(rawData);
									biometria2 = new BiometriaControlId(image, ImageUtils.ImageBufferToBitmap(image, width, height), rawData, qtdQualidade);
								}
								else
								{
									biometria2 = HubClientController.GetTemplateControlId(image, width, height);
								}

							}
							else
							{
								biometria2 = new BiometriaControlId(image, ImageUtils.ImageBufferToBitmap(image, width, height), Convert.FromBase64String(template), quality);
							}
						}

						SalvarImagem(GlobalVariables.BIOMETRIA_TEMP_PATH_DIGITAL2, biometria2.DigitalImage);

						Application.Current.Dispatcher.Invoke((Action)(() =>
						{
							tbDigital2.Visibility = Visibility.Hidden;
							gifAguarde1.Visibility = Visibility.Hidden;
							gifAguarde2.Visibility = Visibility.Hidden;
							imDigital2.Visibility = Visibility.Visible;
							imDigital2.Source = biometria2.DigitalImage.ToImageSource(ImageFormat.Bmp);
						}));
						

						Application.Current.Dispatcher.Invoke((Action)(() =>
						{
							CarregarQualidadeBiometria(ref this.pbQualidadeDigital2, biometria2.Qualidade.GetValueOrDefault());
						}));

					}
				}

			}
			catch (Exception ex)
			{
				// Any exception ends the run after logging. CancelCapture releases the SDK, and
				// RunWorkerCompleted still re-enables the button.
				LogManager.Add(null, LogTipo.ERRO, "Erro ao capturar digitais: " + ex.Message + "------" + ex.StackTrace);
				idbio.CancelCapture();
			}
		}

		/// <summary>
		/// BackgroundWorker raises this on the context that started it, the UI thread here, so the
		/// button is set directly. It runs after success, after cancellation and after a caught
		/// error.
		/// </summary>
		private void bgwCapturaDigitais_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			this.btIniciarCaptura.Content = "Reiniciar captura";
			this.btIniciarCaptura.IsEnabled = true;
		}

		/// <summary>
		/// Creates the folder if needed and replaces any existing file; File.Delete does nothing
		/// when the file is absent.
		/// </summary>
		public void SalvarImagem(string path, System.Drawing.Image imagem)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.Delete(path);
			imagem.Save(path);
		}

		/// <summary>
		/// Shows the value on the bar and uses the first colour when the value reaches
		/// BIOMETRIA_QUALIDADE_MINIMA and the second otherwise, so 50 gets the first colour and 49
		/// the second.
		/// </summary>
		private void CarregarQualidadeBiometria(ref ProgressBar progressBar, int value)
		{
			progressBar.Value = value;
			progressBar.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString((value >= BIOMETRIA_QUALIDADE_MINIMA) ? "#349E36" : "#EB4034"));
		}

		/// <summary>
		/// Timeout handler for remote captures. The timer is disabled first because
		/// System.Timers.Timer repeats by default. For a Control iD module with
		/// Conectar_equipamentos set, it asks the terminal to cancel on a background task. For
		/// every manufacturer it then clears the form, logs the timeout and shows the failure
		/// message.
		/// </summary>
		private void OnTimedEvent(Object source, ElapsedEventArgs e)
		{
			timerCapturaRemota.Enabled = false;
			BiometriaLeituraDevice biometriaSelecionada = null;

			if (biometriaFabricante == EquipamentoFabricante.CONTROL_ID)
			{

				Application.Current.Dispatcher.Invoke((Action)(() => 
				{
					// cbLeitora belongs to the UI thread, so the entry is read inside Invoke.
					biometriaSelecionada = listBiometriaLeituraDevice.ElementAt(this.cbLeitora.SelectedIndex);
				}));
				Thread.Sleep(100);
            }
			
			
			if (biometriaSelecionada != null && biometriaFabricante == EquipamentoFabricante.CONTROL_ID && biometriaSelecionada.tipo == BiometriaLeituraDeviceTipo.MODULO)
			{
				if (!GlobalVariables.ControlIdAtiva())
				{
					Support.LogManager.Add(null, LogTipo.INTEGRACAO, "Não há terminais control id ativos no sistema");
				}

				else if (!GlobalVariables.listControlIdController.Any(x => x.GetControladoraControlId().ModuloId == biometriaSelecionada.moduloId))
				{
					Support.LogManager.Add(null, LogTipo.INTEGRACAO, "Terminal selecionado não está ativo no sistema");
				}
				else if (GlobalVariables.Conectar_equipamentos)
				{
					Task.Factory.StartNew(() => {
						GlobalVariables.listControlIdController
						.FirstOrDefault(x => x.GetControladoraControlId().ModuloId == biometriaSelecionada.moduloId)
						.CancelRemoteCapture();
					});

				}
			}
			
			LimparCapturaDigitais();
			Support.LogManager.Add(null, LogTipo.INTEGRACAO, "Cancelamento de captura de biometria: Timeout", DateTime.Now);
			MessageBoxPersonalizada.Show(GlobalVariables.MainWindow, "O terminal biométrico não conseguiu identificar uma biometria, tente novamente.", "Atenção", "warning", "OK");
		}

		private void BtIniciarCaptura_Click(object sender, RoutedEventArgs e)
		{
			IniciarCapturaDigitais();
		}

		/// <summary>
		/// Refreshes the reader side after a manufacturer change: Virdi starts its SDK capture, and
		/// every other manufacturer re-lists the readers.
		/// </summary>
		private void ConfigurarFormBiometrias()
		{
			if (BiometriaFabricante == null) return;

			if (biometriaFabricante == EquipamentoFabricante.VIRDI)
			{
				VirdiFOH02S.FingerPrintCapture();
			}
			else
			{
				ProcurarDispositivosLeituraBiometria();
			}
		}

		/// <summary>
		/// Shows the panel for the manufacturer and prepares its reader. Both panels start hidden,
		/// so a null or unlisted manufacturer leaves neither panel visible.
		/// </summary>
		private void ConfigurarBiometria()
		{
			//Início esconde elementos
			bioCadastro.Visibility = Visibility.Hidden;
			bioVirdi.Visibility = Visibility.Hidden;
			//Termino esconde elementos

			if (biometriaFabricante == EquipamentoFabricante.LINEAR)
			{
				bioCadastro.Visibility = Visibility.Visible;
				cbLeitora.IsEnabled = true;
			}
			else if (biometriaFabricante == EquipamentoFabricante.CONTROL_ID)
			{
				bioCadastro.Visibility = Visibility.Visible;
				// CIDBio.Init gives RC_OK on success, negative codes for errors and positive codes
				// for warnings; only RC_OK marks the reader connected.
				RetCode ucode = CIDBio.Init();

				if (ucode == RetCode.RC_OK)
				{
					iDBioConectado = true;
				}
				else if (ucode < 0)
				{
					Support.LogManager.Add(null, LogTipo.ERRO, $"Erro ao iniciar leitor biométrico: {CIDBio.GetErrorMessage(ucode)}");
					iDBioConectado = false;
				}
				else
				{
					Support.LogManager.Add(null, LogTipo.INTEGRACAO, $"Aviso ao iniciar leitor biométrico: {CIDBio.GetErrorMessage(ucode)}");
					iDBioConectado = false;
				}
			}
			else if (biometriaFabricante == EquipamentoFabricante.INTELBRAS_CM351)
			{
				bioCadastro.Visibility = Visibility.Visible;
				// Each Intelbras controller is created only when its field is null. A CM351
				// connect error is caught and only recorded in intelbrasCM351Conectado.
				if (intelbrassCM351 == null)
				{
					intelbrassCM351 = new IntelbrasCM351Controller();
					intelbrassCM351.BiometriaCapturada += new BiometriaCapturada(BiometriaIntelbrasCapturada);

					try
					{
						intelbrassCM351.Conecta();
						intelbrasCM351Conectado = true;
					}
					catch (Exception)
					{
						intelbrasCM351Conectado = false;
					}
				}

				// Inicializar CM3410
				if (intelbrassCM3410 == null)
				{
					intelbrassCM3410 = new IntelbrasCM3410Controller();
					intelbrassCM3410.BiometriaCapturada += new BiometriaCapturada(BiometriaIntelbrasCapturada);
					intelbrassCM3410.ProgressoCaptura += (sender, e) =>
						 {
							 GlobalVariables.MainWindow?.novoDispositivo?.CarregarMsgTela(false, e.Mensagem);
						 };
				}
				cbLeitora.IsEnabled = true;
			}
			else if (biometriaFabricante == EquipamentoFabricante.VIRDI)
			{
				bioVirdi.Visibility = Visibility.Visible;
				cbLeitora.IsEnabled = true;
				// A new Virdi controller is created and connected on every switch to Virdi.
				VirdiFOH02S = new VirdiFOH02SCController();
				VirdiFOH02S.ConnectDevice();
			}
			else if (biometriaFabricante == EquipamentoFabricante.HIKVISION)
			{
				bioCadastro.Visibility = Visibility.Visible;
				cbLeitora.IsEnabled = true;
			}
		}

		

		/// <summary>
		/// Accepts a remote-capture template only when it carries the current idCapturaBiometria;
		/// any other id is logged and dropped. On a match the timer stops, and the id resets to 0
		/// so a second delivery with the same nonzero id is dropped. The template fills both slots
		/// with quality 100, which passes BIOMETRIA_QUALIDADE_MINIMA.
		/// </summary>
		public void FinalizarCapturaBiometria(long user_id, string templateImage64)
		{
			
			Support.LogManager.Add(null, LogTipo.INTEGRACAO, $"Captura de digital, status: template recebido na tela novabiometria para morador {moradorNome}, id da captura {idCapturaBiometria}, cadastrado por {GlobalVariables.PessoaLogada?.nome}");

			if (idCapturaBiometria != user_id)
			{
				Support.LogManager.Add(null, LogTipo.INTEGRACAO, $"Biometria com id " + user_id + " descartada, esperando biometria com id " + idCapturaBiometria);
				return;
			}


			timerCapturaRemota.Enabled = false;
			Application.Current.Dispatcher.Invoke((Action)(() =>
			{
				gifAguardeGrande.Visibility = Visibility.Hidden;
				imgSucesso.Visibility = Visibility.Visible;
				tbDigital2.Visibility = Visibility.Hidden;
				btIniciarCaptura.IsEnabled = true;
			}));
			idCapturaBiometria = 0;
			biometria1 = new BiometriaControlId(null, null, Convert.FromBase64String(templateImage64), 100);
			biometria2 = new BiometriaControlId(null, null, Convert.FromBase64String(templateImage64), 100);

		}

		private void UserControl_Unloaded(object sender, RoutedEventArgs e)
		{
			FecharLeitoresBiometria();
		}
		/// <summary>
		/// Terminates the iDBio SDK and disconnects the CM351 controller when one was created.
		/// </summary>
		public void FecharLeitoresBiometria()
		{
			CIDBio.Terminate();

			if (intelbrassCM351 != null)
			{
				intelbrassCM351.Desconecta();
			}
        }

		/// <summary>
		/// Stops a local capture. CancelCapture releases a blocked iDBio call so the worker reaches
		/// its CancellationPending check, and CancelAsync sets that flag. The 100 ms pause gives
		/// the loop time to see it before the Linear reader is disconnected.
		/// </summary>
		public void CancelarCaptura()
		{
			idbio.CancelCapture();
			bgwCapturaDigitais.CancelAsync();
			Thread.Sleep(100);
			if (biometriaController != null)
			{
				biometriaController.DesconectarDispositivo();
				biometriaController = null;
			}
		}

		/// <summary>
		/// Image callback for the Hikvision USB reader, dispatched because it may be raised from
		/// the capture task. Pass 1 or lower fills the first slot and starts the second spinner;
		/// later passes fill the second slot.
		/// </summary>
		private void AtualizarImagemHikUsb(BitmapImage imagem, int passagem)
		{
			Application.Current.Dispatcher.Invoke((Action)(() =>
			{
				this.gifAguardeGrande.Visibility = Visibility.Hidden;
				conjBio1.Visibility = Visibility.Visible;
				conjBio2.Visibility = Visibility.Visible;
				if (passagem <= 1)
				{
					tbDigital1.Visibility = Visibility.Hidden;
					gifAguarde1.Visibility = Visibility.Hidden;
					imDigital1.Visibility = Visibility.Visible;
					imDigital1.Source = imagem;

					tbDigital2.Visibility = Visibility.Hidden;
					gifAguarde2.Visibility = Visibility.Visible;
				}
				else
				{
					tbDigital2.Visibility = Visibility.Hidden;
					gifAguarde2.Visibility = Visibility.Hidden;
					imDigital2.Visibility = Visibility.Visible;
					imDigital2.Source = imagem;
				}
			}));
		}

		/// <summary>
		/// The same quality value fills both bars.
		/// </summary>
		private void AtualizarQualidadeHikUsb(int qualidade)
		{
			Application.Current.Dispatcher.Invoke((Action)(() =>
			{
				CarregarQualidadeBiometria(ref pbQualidadeDigital1, qualidade);
				CarregarQualidadeBiometria(ref pbQualidadeDigital2, qualidade);
			}));
		}

		/// <summary>
		/// Waits while an iDBio capture runs, checking every 100 ms, but no longer than 3 seconds
		/// after the capture began. A capture started 1 second ago leads to about 2 more seconds of
		/// waiting. The result is true in every case.
		/// </summary>
		public bool CanClose()
		{
			while(!canClose && dtUltimaCaptura != null && ((DateTime)dtUltimaCaptura).AddSeconds(3) > DateTime.Now)
			{
				Thread.Sleep(100);
			}
			return true;
		}
		/// <summary>
		/// Starts the Virdi SDK capture again; for other manufacturers the click does nothing.
		/// </summary>
		private void BtAssociarBiometria_Click(object sender, RoutedEventArgs e)
		{
			if(biometriaFabricante == EquipamentoFabricante.VIRDI)
            {
				VirdiFOH02S.FingerPrintCapture();
             }
		}

        /// <summary>
        /// Unticks all ten finger boxes so that each click handler leaves exactly one box ticked.
        /// </summary>
        private void DesabilitarDedos()
        {
			this.polegar_direito.IsChecked = false;
			this.indicador_direito.IsChecked = false;
			this.medio_direito.IsChecked = false;
			this.anelar_direito.IsChecked = false;
			this.minimo_direito.IsChecked = false;
			this.polegar_esquerdo.IsChecked = false;
			this.indicador_esquerdo.IsChecked = false;
			this.medio_esquerdo.IsChecked = false;
			this.anelar_esquerdo.IsChecked = false;
			this.minimo_esquerdo.IsChecked = false;
		}

		/// <summary>
		/// Each finger handler ticks its box and stores its number with the same mapping as the
		/// DigitalNum setter. It then clears the form so a template taken for another finger is not
		/// kept.
		/// </summary>
		private void Indicador_esquerdo_Click(object sender, RoutedEventArgs e)
        {
			this.DesabilitarDedos();
			this.indicador_esquerdo.IsChecked = true;
			this.dedoSelecionado = 4;
			this.LimparCapturaDigitais();
		}

		private void Polegar_esquerdo_Click(object sender, RoutedEventArgs e)
        {
			this.DesabilitarDedos();
			this.polegar_esquerdo.IsChecked = true;
			this.dedoSelecionado = 5;
			this.LimparCapturaDigitais();
		}

		private void Medio_esquerdo_Click(object sender, RoutedEventArgs e)
        {
			this.DesabilitarDedos();
			this.medio_esquerdo.IsChecked = true;
			this.dedoSelecionado = 3;
			this.LimparCapturaDigitais();
		}

		private void Anelar_esquerdo_Click(object sender, RoutedEventArgs e)
        {
			this.DesabilitarDedos();
			this.anelar_esquerdo.IsChecked = true;
			this.dedoSelecionado = 2;
			this.LimparCapturaDigitais();
		}

		private void Minimo_esquerdo_Click(object sender, RoutedEventArgs e)
        {
			this.DesabilitarDedos();
			this.minimo_esquerdo.IsChecked = true;
			this.dedoSelecionado = 1;
			this.LimparCapturaDigitais();
		}

		/// <summary>
		/// The right hand starts at 6 with the thumb, so the right index finger is 7 and the right
		/// little finger is 10.
		/// </summary>
		private void Polegar_direito_Click(object sender, RoutedEventArgs e)
        {
			this.DesabilitarDedos();
			this.polegar_direito.IsChecked = true;
			this.dedoSelecionado = 6;
			this.LimparCapturaDigitais();
		}

		private void Indicador_direito_Click(object sender, RoutedEventArgs e)
        {
			this.DesabilitarDedos();
			this.indicador_direito.IsChecked = true;
			this.dedoSelecionado = 7;
			this.LimparCapturaDigitais();
		}

		private void Medio_direito_Click(object sender, RoutedEventArgs e)
        {
			this.DesabilitarDedos();
			this.medio_direito.IsChecked = true;
			this.dedoSelecionado = 8;
			this.LimparCapturaDigitais();
		}

		private void Anelar_direito_Click(object sender, RoutedEventArgs e)
        {
			this.DesabilitarDedos();
			this.anelar_direito.IsChecked = true;
			this.dedoSelecionado = 9;
			this.LimparCapturaDigitais();
		}

		private void Minimo_direito_Click(object sender, RoutedEventArgs e)
        {
			this.DesabilitarDedos();
			this.minimo_direito.IsChecked = true;
			this.dedoSelecionado = 10;
			this.LimparCapturaDigitais();
		}
    }
}
