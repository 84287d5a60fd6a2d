using Integrador.Connectivity.SignalR.Hub;
using Integrador.Sincronismo.Models;
using Integrador.Utility;
using MiveMex;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
using MiveMex.DB.Utility;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo.Intelbras;
using MiveMex.Support;
using MiveMex.WSAcesso;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ComandoModulo = Integrador.Sincronismo.Models.ComandoModulo;
using Dispositivo = MiveMex.DB.Model.Dispositivo;
using ReceptorSaida = MiveMex.DB.Model.ReceptorSaida;
using Request = Integrador.Sincronismo.Models.Request;

namespace Integrador.Controller
{
    using ModuloStatus = MiveMex.Enumeration.ModuloStatus;
    /// <summary>
    /// Wraps one camera. It keeps the event socket and its reconnect loop, the keep-alive polling,
    /// and the HTTP calls that maintain the TrafficRedList of plates that open the gate.
    /// </summary>
    public class IntelbrasCameraController : IDisposable
    {
        /// <summary>
        /// Holds only a subset of the event fields.
        /// </summary>
        public class Evento
        {
            public string Name { get; set; }
            public int ObjectID { get; set; }
            public string OpenStrobeState { get; set; }
            public string PlateNumber { get; set; }
            public int Position { get; set; }
        }

        /// <summary>
        /// Classe **TrafficCar** que representa os dados retirados do evento de placa do módulo Intelbras
        /// </summary>
        public class TrafficCar
        {
            /// <summary>
            /// Propriedade **BlackList** que recebe a black-list do evento.
            /// </summary>
            public BlackList BlackList { get; set; }

            /// <summary>
            /// Get e Set da propriedade **CapTime**
            /// </summary>
            public double CapTime { get; set; }

            /// <summary>
            /// Get e Set da propriedade **CarType**
            /// </summary>
            /// <value>Pode ser Automobile ou MotorCycle</value>
            public string CarType { get; set; }

            /// <summary>
            /// Get e Set da propriedade **CountInGroup**
            /// </summary>
            public int CountInGroup { get; set; }

            /// <summary>
            /// Get e Set da propriedade **Country**
            /// </summary>
            public string Country { get; set; }

            /// <summary>
            /// Get e Set da propriedade **DefendCode**
            /// </summary>
            public string DefendCode { get; set; }

            /// <summary>
            /// Get e Set da propriedade **DeviceAddress**
            /// </summary>
            public string DeviceAddress { get; set; }

            /// <summary>
            /// Propriedade **Direction** onde 0: Entrada 1: Saída
            /// </summary>
            public int Direction { get; set; }

            /// <summary>
            /// Get e Set da propriedade **DrivingDirection**
            /// </summary>
            public List<string> DrivingDirection { get; set; }

            /// <summary>
            /// Get e Set da propriedade **Event**
            /// </summary>
            public string Event { get; set; }

            /// <summary>
            /// Get e Set da propriedade **GroupID**
            /// </summary>
            public int GroupID { get; set; }

            /// <summary>
            /// Get e Set da propriedade **IndexInGroup**
            /// </summary>
            public int IndexInGroup { get; set; }

            /// <summary>
            /// Get e Set da propriedade **Lane**
            /// </summary>
            public int Lane { get; set; }

            /// <summary>
            /// Get e Set da propriedade **LowerSpeedLimit**
            /// </summary>
            public int LowerSpeedLimit { get; set; }

            /// <summary>
            /// Get e Set da propriedade **MachineAddress**
            /// </summary>
            public string MachineAddress { get; set; }

            /// <summary>
            /// Get e Set da propriedade **MachineName**
            /// </summary>
            public string MachineName { get; set; }

            /// <summary>
            /// Propriedade **PlateColor** da placa que originou o evento.
            /// </summary>
            public string PlateColor { get; set; }

            /// <summary>
            /// Propriedade **PlateNumber** onde fica propriamente dito a Placa.
            /// </summary>
            public string PlateNumber { get; set; }

            /// <summary>
            /// Gets or sets the type of the plate.
            /// </summary>
            /// <value>
            /// The type of the plate.
            /// </value>
            public string PlateType { get; set; }

            /// <summary>
            /// Get e Set da propriedade **RoadwayNo**
            /// </summary>
            public string RoadwayNo { get; set; }

            /// <summary>
            /// Get e Set da propriedade **RouteNo**
            /// </summary>
            public string RouteNo { get; set; }

            /// <summary>
            /// Get e Set da propriedade **Speed**
            /// </summary>
            public int Speed { get; set; }

            /// <summary>
            /// Get e Set da propriedade **UpperSpeedLimit**
            /// </summary>
            public int UpperSpeedLimit { get; set; }

            /// <summary>
            /// Get e Set da propriedade **VehicleColor**
            /// </summary>
            public string VehicleColor { get; set; }

            /// <summary>
            /// Get e Set da propriedade **VehicleSign**
            /// </summary>
            public string VehicleSign { get; set; }

            /// <summary>
            /// Get e Set da propriedade **VehicleSize**
            /// </summary>
            public string VehicleSize { get; set; }

            /// <summary>
            /// Lista branca que registou o evento de acionamento do módulo.
            /// </summary>
            public WhiteList WhiteList { get; set; }
        }

        /// <summary>
        /// Classe **EventoTrafficJunction** que recebe todos  os dados do evento de placa da Intelbras
        /// </summary>
        public class EventoTrafficJunction
        {

            /// <summary>
            /// Get e Set da propriedade **Action**
            /// </summary>
            public string Action { get; set; }

            /// <summary>
            /// Get e Set da propriedade **Class**
            /// </summary>
            public string Class { get; set; }

            /// <summary>
            /// Get e Set da propriedade **Code**
            /// </summary>
            public string Code { get; set; }

            /// <summary>
            /// Get e Set da propriedade **CommInfo** que recupera informações de parking.
            /// </summary>
            public CommInfo CommInfo { get; set; }

            /// <summary>
            /// Get e Set da propriedade **CountInGroup**
            /// </summary>
            public int CountInGroup { get; set; }

            /// <summary>
            /// Get e Set da propriedade **EncodeSequence**
            /// </summary>
            public int EncodeSequence { get; set; }

            /// <summary>
            /// Get e Set da propriedade **EncodeTimes**
            /// </summary>
            public int EncodeTimes { get; set; }

            /// <summary>
            /// Get e Set da propriedade **EventStatus**
            /// </summary>
            public int EventStatus { get; set; }

            /// <summary>
            /// Sequencing fields copied as sent in the event JSON. Nothing in this class reads
            /// them.
            /// </summary>
            public int FrameSequence { get; set; }

            public int GroupID { get; set; }

            public int IndexInGroup { get; set; }

            /// <summary>
            /// Get e Set da propriedade **JunctionDirection**
            /// </summary>
            public string JunctionDirection { get; set; }

            /// <summary>
            /// Get e Set da propriedade **Lane**
            /// </summary>
            public int Lane { get; set; }

            /// <summary>
            /// Get e Set da propriedade **LightColor**
            /// </summary>
            public dynamic LightColor { get; set; }

            /// <summary>
            /// Get e Set da propriedade **Mark**
            /// </summary>
            public int Mark { get; set; }

            /// <summary>
            /// Get e Set da propriedade **Name**
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// Get e Set da propriedade **OSDFormat**
            /// </summary>
            public List<int> OSDFormat { get; set; }

            /// <summary>
            /// Get e Set da propriedade **Object**
            /// </summary>
            public Object Object { get; set; }

            /// <summary>
            /// Get e Set da propriedade **ObjectID**
            /// </summary>
            public int ObjectID { get; set; }

            /// <summary>
            /// Get e Set da propriedade **OpenStrobeState** que retorna o estado do módulo de acionamento.
            /// </summary>
            public string OpenStrobeState { get; set; }

            /// <summary>
            /// Get e Set da propriedade **PTS**
            /// </summary>
            public double PTS { get; set; }

            /// <summary>
            /// Get e Set da propriedade **PicMergeType**
            /// </summary>
            public dynamic PicMergeType { get; set; }

            /// <summary>
            /// Get e Set da propriedade **PicType**
            /// </summary>
            public int PicType { get; set; }

            /// <summary>
            /// Get e Set da propriedade **RedLightUTC**
            /// </summary>
            public dynamic RedLightUTC { get; set; }

            /// <summary>
            /// Get e Set da propriedade **RedLightUTCMS**
            /// </summary>
            public dynamic RedLightUTCMS { get; set; }

            /// <summary>
            /// Get e Set da propriedade **RuleId**
            /// </summary>
            public int RuleId { get; set; }

            /// <summary>
            /// Get e Set da propriedade **Sequence**
            /// </summary>
            public int Sequence { get; set; }

            /// <summary>
            /// Get e Set da propriedade **SerialNo**
            /// </summary>
            public string SerialNo { get; set; }

            /// <summary>
            /// Get e Set da propriedade **SnapSequence**
            /// </summary>
            public int SnapSequence { get; set; }

            /// <summary>
            /// Get e Set da propriedade **SnapSourceCombine**
            /// </summary>
            public bool SnapSourceCombine { get; set; }

            /// <summary>
            /// Get e Set da propriedade **Source**
            /// </summary>
            public long Source { get; set; }

            /// <summary>
            /// Get e Set da propriedade **Speed**
            /// </summary>
            public int Speed { get; set; }

            /// <summary>
            /// **TrafficalCar** que é a principal classe do evento.
            /// </summary>
            public TrafficCar TrafficCar { get; set; }

            /// <summary>
            /// Get e Set da propriedade **TriggerType**
            /// </summary>
            public int TriggerType { get; set; }

            /// <summary>
            /// Get e Set da propriedade **UTC**
            /// </summary>
            public int UTC { get; set; }

            /// <summary>
            /// Get e Set da propriedade **UTCMS**
            /// </summary>
            public int UTCMS { get; set; }

            /// <summary>
            /// Get e Set da propriedade **Vehicle**
            /// </summary>
            public Vehicle Vehicle { get; set; }

            /// <summary>
            /// Get e Set da propriedade **VehicleDirection** que retorna se é entrada, saída, esquerda, direita, straight.
            /// </summary>
            /// <value>
            /// Pode ser os campos INPUT, OUTPUT, L2R, R2L, Straight
            /// </value>
            public string VehicleDirection { get; set; }

            /// <summary>
            /// Get e Set da propriedade **VehicleHeadDirection**
            /// </summary>
            public int VehicleHeadDirection { get; set; }

            /// <summary>
            /// Get e Set da propriedade **ViolationSnapSource**
            /// </summary>
            public int ViolationSnapSource { get; set; }
        }

        /// <summary>
        /// Named Object, so inside this class the unqualified name means this type and not
        /// System.Object.
        /// </summary>
        public class Object
        {
            /// <summary>
            /// Get e Set da propriedade **Action**
            /// </summary>
            public string Action { get; set; }

            /// <summary>
            /// Get e Set da propriedade **BoundingBox**
            /// </summary>
            public List<int> BoundingBox { get; set; }

            /// <summary>
            /// Get e Set da propriedade **Category**
            /// </summary>
            public string Category { get; set; }

            /// <summary>
            /// Get e Set da propriedade **Center**
            /// </summary>
            public List<int> Center { get; set; }

            /// <summary>
            /// Get e Set da propriedade **Confidence**
            /// </summary>
            public int Confidence { get; set; }

            /// <summary>
            /// Get e Set da propriedade **Country**
            /// </summary>
            public string Country { get; set; }

            /// <summary>
            /// Get e Set da propriedade **MainColor**
            /// </summary>
            public List<int> MainColor { get; set; }

            /// <summary>
            /// Get e Set da propriedade **MainSeat**
            /// </summary>
            public MainSeat MainSeat { get; set; }

            /// <summary>
            /// Get e Set da propriedade **ObjectID**
            /// </summary>
            public int ObjectID { get; set; }

            /// <summary>
            /// Get e Set da propriedade **ObjectType**
            /// </summary>
            public string ObjectType { get; set; }

            /// <summary>
            /// Get e Set da propriedade **OriginalBoundingBox**
            /// </summary>
            public List<int> OriginalBoundingBox { get; set; }

            /// <summary>
            /// Get e Set da propriedade **Province**
            /// </summary>
            public string Province { get; set; }

            /// <summary>
            /// Get e Set da propriedade **RelativeID**
            /// </summary>
            public int RelativeID { get; set; }

            /// <summary>
            /// Get e Set da propriedade **ShotFrame**
            /// </summary>
            public bool ShotFrame { get; set; }

            /// <summary>
            /// Get e Set da propriedade **SlaveSeat**
            /// </summary>
            public SlaveSeat SlaveSeat { get; set; }

            /// <summary>
            /// Get e Set da propriedade **Speed**
            /// </summary>
            public int Speed { get; set; }

            /// <summary>
            /// Get e Set da propriedade **Text**
            /// </summary>
            public string Text { get; set; }

            /// <summary>
            /// Get e Set da propriedade **TrackType**
            /// </summary>
            public int TrackType { get; set; }

            /// <summary>
            /// Get e Set da propriedade **ValidAnalyseAttributes**
            /// </summary>
            public int ValidAnalyseAttributes { get; set; }
        }

        /// <summary>
        /// Classe que recebe por qual white-list o evento foi acionado.
        /// </summary>
        public class AuthorityList
        {
            /// <summary>
            /// Get e Set da propriedade **OpenGate**
            /// </summary>
            public bool OpenGate { get; set; }
        }

        /// <summary>
        /// Classe que recebe por qual black-list o evento foi acionado.
        /// </summary>
        public class BlackList
        {
            /// <summary>
            /// Get e Set da propriedade **Enable**
            /// </summary>
            public bool Enable { get; set; }
        }

        /// <summary>
        /// Classe que recebe as informações do Parking
        /// </summary>
        public class CommInfo
        {
            /// <summary>
            /// Get e Set da propriedade **Country**
            /// </summary>
            public string Country { get; set; }

            /// <summary>
            /// Get e Set da propriedade **ParkType**
            /// </summary>
            public int ParkType { get; set; }

            /// <summary>
            /// Get e Set da propriedade **Province**
            /// </summary>
            public string Province { get; set; }

            /// <summary>
            /// Get e Set da propriedade **SnapCategory**
            /// </summary>
            public string SnapCategory { get; set; }
        }

        /// <summary>
        /// Classe **MainSeat**
        /// </summary>
        public class MainSeat
        {
            /// <summary>
            /// Get e Set da propriedade **DriverCalling**
            /// </summary>
            public string DriverCalling { get; set; }

            /// <summary>
            /// Get e Set da propriedade **DriverSmoking**
            /// </summary>
            public string DriverSmoking { get; set; }

            /// <summary>
            /// Get e Set da propriedade **SafeBelt**
            /// </summary>
            public string SafeBelt { get; set; }
        }

        /// <summary>
        /// **SlaveSeat**
        /// </summary>
        public class SlaveSeat
        {
            /// <summary>
            /// Get e Set da propriedade **DriverCalling**
            /// </summary>
            public string DriverCalling { get; set; }

            /// <summary>
            /// Get e Set da propriedade **DriverSmoking**
            /// </summary>
            public string DriverSmoking { get; set; }

            /// <summary>
            /// Get e Set da propriedade **SafeBelt**
            /// </summary>
            public string SafeBelt { get; set; }
        }

        /// <summary>
        /// Classe Vehicle que retorna várias informações que estão repetidas nas classes TrafficalCar e Object.
        /// </summary>
        public class Vehicle
        {
            /// <summary>
            /// Get e Set da propriedade **Action**
            /// </summary>
            public string Action { get; set; }

            /// <summary>
            /// Get e Set da propriedade **BoundingBox**
            /// </summary>
            public List<int> BoundingBox { get; set; }

            /// <summary>
            /// Get e Set da propriedade **CarLogoIndex**
            /// </summary>
            public int CarLogoIndex { get; set; }

            /// <summary>
            /// Get e Set da propriedade **CarSeriesIndex**
            /// </summary>
            public dynamic CarSeriesIndex { get; set; }

            /// <summary>
            /// Get e Set da propriedade **CarSeriesIndexYear**
            /// </summary>
            public dynamic CarSeriesIndexYear { get; set; }

            /// <summary>
            /// Get e Set da propriedade **Category**
            /// </summary>
            public string Category { get; set; }

            /// <summary>
            /// Get e Set da propriedade **Center**
            /// </summary>
            public List<int> Center { get; set; }

            /// <summary>
            /// Get e Set da propriedade **Confidence**
            /// </summary>
            public int Confidence { get; set; }

            /// <summary>
            /// Get e Set da propriedade **HeadDirection**
            /// </summary>
            public int HeadDirection { get; set; }

            /// <summary>
            /// Get e Set da propriedade **MainColor**
            /// </summary>
            public List<int> MainColor { get; set; }

            /// <summary>
            /// Get e Set da propriedade **ObjectID**
            /// </summary>
            public int ObjectID { get; set; }

            /// <summary>
            /// Get e Set da propriedade **ObjectType**
            /// </summary>
            public string ObjectType { get; set; }

            /// <summary>
            /// Get e Set da propriedade **OriginalBoundingBox**
            /// </summary>
            public List<int> OriginalBoundingBox { get; set; }

            /// <summary>
            /// Get e Set da propriedade **RelativeID**
            /// </summary>
            public int RelativeID { get; set; }

            /// <summary>
            /// Get e Set da propriedade **ShotFrame**
            /// </summary>
            public bool ShotFrame { get; set; }

            /// <summary>
            /// Get e Set da propriedade **Speed**
            /// </summary>
            public int Speed { get; set; }

            /// <summary>
            /// Get e Set da propriedade **SubText**
            /// </summary>
            public string SubText { get; set; }

            /// <summary>
            /// Get e Set da propriedade **Text**
            /// </summary>
            public string Text { get; set; }

            /// <summary>
            /// Get e Set da propriedade **ValidAnalyseAttributes**
            /// </summary>
            public int ValidAnalyseAttributes { get; set; }

            /// <summary>
            /// Get e Set da propriedade **VehicleDirection**
            /// </summary>
            public string VehicleDirection { get; set; }

            /// <summary>
            /// Get e Set da propriedade **VehicleTypeInTollStation**
            /// </summary>
            public string VehicleTypeInTollStation { get; set; }
        }

        /// <summary>
        /// Classe que recebe a white-list que o evento foi acionado.
        /// </summary>
        public class WhiteList
        {
            /// <summary>
            /// Get e Set da propriedade **AuthorityList**
            /// </summary>
            public AuthorityList AuthorityList { get; set; }

            /// <summary>
            /// Get e Set da propriedade **BeginTime**
            /// </summary>
            public string BeginTime { get; set; }

            /// <summary>
            /// Get e Set da propriedade **CancelTime**
            /// </summary>
            public string CancelTime { get; set; }

            /// <summary>
            /// Get e Set da propriedade **CardID**
            /// </summary>
            public string CardID { get; set; }
            /// <summary>
            /// Get e Set da propriedade **CreateTime**
            /// </summary>
            public int CreateTime { get; set; }
            /// <summary>
            /// Plate-list fields echoed in the event. TrustCar is the one the event handler checks
            /// before recording a passage.
            /// </summary>
            public string DepartMent { get; set; }
            public bool Enable { get; set; }
            public string MasterOfCar { get; set; }
            public string PlateColor { get; set; }
            public string PlateNumber { get; set; }
            public string PlateType { get; set; }
            public int RecNo { get; set; }
            public string TelephoneNumber { get; set; }
            public bool TrustCar { get; set; }
            public string VehicleColor { get; set; }
            public string VehicleType { get; set; }
        }

        /// <summary>
        /// All fields are kept as the camera's raw text, including RecNo and CreateTime, because
        /// they are read by regex from the key=value reply.
        /// </summary>
        public class TrafficRecord
        {
            public string BeginTime { get; set; }
            public string CancelTime { get; set; }
            public string CardID { get; set; }
            public string CreateTime { get; set; }
            public string DepartMent { get; set; }
            public string MasterOfCar { get; set; }
            public string PlateColor { get; set; }
            public string PlateNumber { get; set; }
            public string PlateType { get; set; }
            public string RecNo { get; set; }
            public string TelephoneNumber { get; set; }
            public string VehicleColor { get; set; }
            public string VehicleType { get; set; }

            /// <summary>
            /// This JSON form is what ParseTrafficListRecord sends to the central service for each
            /// stored plate.
            /// </summary>
            public override string ToString()
            {
                return JsonConvert.SerializeObject(this);
            }
        }

        /// <summary>
        /// Variável que recupera a camera.
        /// </summary>
        private IntelbrasCamera camera;

        /// <summary>
        /// Variável que recupera a URL do equipamento.
        /// </summary>
        private string urlDevice;

        /// <summary>
        /// Propriedade **conectado** para ver se a Camera está conectada.
        /// </summary>
        private bool conectado = false;

        /// <summary>
        /// Waiter supplied by the latest insert or update. It is set and cleared once the camera's
        /// answer is handled.
        /// </summary>
        private WaitManager waitManager;
        /// <summary>
        /// Tarefa de keep-alive
        /// </summary>
        private Task taskKeepAlive;

        /// <summary>
        /// Conexão TCP de escuta dos eventos da câmera.
        /// </summary>
        private TcpClient tcp;

        /// <summary>
        /// Indica se uma reconexão está em andamento.
        /// </summary>
        private bool reconectando;

        /// <summary>
        /// Classe que controla o módulo da camera
        /// </summary>
        /// <param name="camera">Atributo IntelbrasCamera</param>
        public IntelbrasCameraController(IntelbrasCamera camera)
        {
            this.camera = camera;
        }

        /// <summary>
        /// Get que retorna a camera.
        /// </summary>
        public IntelbrasCamera GetCamera()
        {
            return camera;
        }

        /// <summary>
        /// Método que monta a URL base do equipamento.
        /// </summary>
        private string GetBaseUrl()
        {
            // All HTTP calls go to the same host and port used for the event socket, under
            // /cgi-bin.
            return "http://" + camera.Ip + ":" + camera.Porta + "/cgi-bin"; ;
        }

        /// <summary>
        /// Método que inicia a escuta de eventos da Câmera.
        /// </summary>
        public void Conectar()
        {
            ListenEvents();
        }

        /// <summary>
        /// Início do processo de reconectar.
        /// </summary>
        private void Reconectar()
        {
            if (reconectando)
                return;

            // Set before the loop so that failures raised by each retry attempt, which call
            // Reconectar again, do not start nested loops.
            reconectando = true;
            conectado = false;
            try
            {
                // tcp can be null if the first connection never got that far. The resulting
                // exception is only logged, and the retries still run.
                tcp.Close();
            }
            catch (Exception ex)
            {
                LogManager.Add(camera, LogTipo.LOG_ERRO, ex.Message, DateTime.Now);
            }

            do
            {
                Thread.Sleep(10 * 1000);
                // Conectar does not wait for the camera's reply. Success is seen only when a
                // callback sets conectado before the next 10-second check.
                Conectar();
            }
            while (!conectado);
            reconectando = false;
            return;
        }

        /// <summary>
        /// Tarefa para realizar o keep-alive da comunicação com o módulo
        /// </summary>
        public void KeepAlive()
        {
            if (taskKeepAlive != null && !taskKeepAlive.IsCompleted)
                return;
            taskKeepAlive = Task.Factory.StartNew(async () =>
            {
                // The body runs at least once even if conectado has already dropped. The loop then
                // polls the camera clock every 10 seconds until a disconnect clears the flag.
                do
                {
                    GetTime();
                    await Task.Delay(10000);
                } while (conectado);
                return;

            }).Unwrap();
        }

        /// <summary>
        /// Loads plates from a JSON file and compares them with the serials of active type-9
        /// devices in the current condominium scope. A plate is matched on PlateNumber equal to the
        /// device serial.
        /// </summary>
        public void Auditar()
        {
            var placas = MiveMex.Util.ReadFromJsonFile<List<TrafficRecord>>(@"I:\json\placasCondominio.json");

            using (var db = new IntegradorDbContext())
            {
                // Type 9 with ativo true is the same filter the event handler uses to find a
                // plate's device.
                var lista = db.Dispositivo.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI).Where(x => x.tipo_id == 9 && x.ativo == true).ToList();

                var listaPlacasExistemAmbos = db.Dispositivo.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI).Where(x => x.tipo_id == 9 && x.ativo == true).Select(x => x.serial).ToList();

                var listaPlacasFaltantesJson = placas.Where(x => !listaPlacasExistemAmbos.Contains(x.PlateNumber)).ToList();
                var listaPlacasFaltantesBanco = lista.Where(x => !listaPlacasExistemAmbos.Contains(x.serial)).ToList();
            }
        }

        /// <summary>
        /// Método que obtém a data e hora no equipamento.
        /// </summary>
        public void GetTime()
        {
            try
            {
                var url = GetBaseUrl() + "/global.cgi?action=getCurrentTime";
                string resposta = Send(url, null);
                DateTime value;
                // Example: a body of "result=" followed by a date and time parses, giving LIGADO.
                // An error text fails TryParse, giving COM_FALHA without reconnecting.
                if (DateTime.TryParse(resposta.Replace("result=", ""), out value))
                    ModuloController.AddLogModuloStatus(camera, ModuloStatus.LIGADO);
                else
                {
                    LogManager.Add(camera, LogTipo.LOG_ALERTA, "Ocorreu um problema ao obter data/hora:  " + resposta);
                    ModuloController.AddLogModuloStatus(camera, ModuloStatus.COM_FALHA);
                }


            }
            catch (Exception ex)
            {
                LogManager.Add(camera, LogTipo.LOG_ERRO, "Falha ao obter data/hora da câmera: " + ex.Message + " ----- " + ex.StackTrace);
                ModuloController.AddLogModuloStatus(camera, ModuloStatus.COM_FALHA,ex);
                // Only exceptions lead to a reconnect. A reachable camera returning an unparseable
                // time keeps the current link.
                Reconectar();
            }
        }

        /// <summary>
        /// Método que realiza as chamadas nos sistemas Intelbras/Dahua
        /// </summary>
        /// <param name="url">URL que será usada na chamada</param>
        /// <param name="data">Campos para serem passados em um método GET.</param>
        /// <returns>A resposta que o Dahua retorna do método GET</returns>
        public string Send(string url, string data)
        {
            try
            {
                // Cria a conexão com o equipamento
                var uri = new Uri(url);
                WebRequest conn = WebRequest.Create(uri);
                CredentialCache myCredentialCache = new CredentialCache();
                myCredentialCache.Add(new Uri(uri.GetLeftPart(UriPartial.Authority)), "Digest", new NetworkCredential(camera.Login, camera.Password));
                conn.Credentials = myCredentialCache;
                conn.Method = "GET";

                // On an HTTP error status GetResponse throws, which leads to the catch below
                // rather than returning the error body.
                WebResponse response = conn.GetResponse();
                Stream content = response.GetResponseStream();

                using (var reader = new System.IO.StreamReader(content))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (System.Net.WebException exc)
            {
                // If the request was interrupted, throw the exception
                // Otherwise, record the error message (the HTTP response)
                using (System.Net.WebResponse resp = exc.Response)
                {
                    var httpResponse = (HttpWebResponse)resp;
                    // A WebException with no response, such as a timeout or refused connection, is
                    // rethrown as is.
                    if (httpResponse == null)
                        throw exc;

                    Console.WriteLine("Error code: {0}", httpResponse.StatusCode);
                    using (Stream data2 = resp.GetResponseStream())
                    using (var reader = new System.IO.StreamReader(data2))
                    {
                        // The camera's error body becomes the exception message, so callers that
                        // log ex.Message record the camera's own error text.
                        throw new Exception(reader.ReadToEnd());
                    }
                }
            }
        }

        /// <summary>
        /// Método que chama o módulo
        /// </summary>
        public void GetCurrentTime()
        {
            var url = GetBaseUrl() + "/global.cgi?action=getCurrentTime";
            string resposta = Send(url, null);
        }

        /// <summary>
        /// Método que define data e hora da Intelbras
        /// </summary>
        public void SetCurrentTime(DateTime dateTime)
        {
            try
            {
                // The date and time are joined with an encoded space because the value is placed
                // in the query string unencoded otherwise.
                var url = GetBaseUrl() + "/global.cgi?action=setCurrentTime&time=" + dateTime.ToString("yyyy-MM-dd") + "%20" + dateTime.ToString("HH:mm:ss");
                string resposta = Send(url, null);
                // The check is case-insensitive and only looks for "ok" anywhere in the body.
                if (resposta.ToLower().Contains("ok"))
                    LogManager.Add(camera, LogTipo.LOG_DEPURACAO, "Data e Hora atualizada com sucesso");
                else
                    LogManager.Add(camera, LogTipo.LOG_ALERTA, "Ocorreu um problema ao definir Data e Hora no equipamento: " + resposta);
            }
            catch (Exception ex)
            {
                LogManager.Add(camera, LogTipo.LOG_ERRO, "Falha ao definir Data e Hora no equipamento: " + ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Extracts the record number from an insert response. The lookahead requires
        /// Environment.NewLine after the value, which is "\r\n" on Windows. Example: "RecNo=57\r\n"
        /// gives 57. A body with no such line, or a non-numeric value, gives null.
        /// </summary>
        public int? GetRespostaId(string resposta)
        {
            int id;
            var temp = System.Text.RegularExpressions.Regex.Match(resposta, "(?<=RecNo=).+?(?=" + Environment.NewLine + ")").Value;
            if (int.TryParse(temp, out id))
                return id;

            return null;
        }

        /// <summary>
        /// Builds the query-string tail shared by insert and update. Each part starts with "&amp;"
        /// so the result can be appended after "name=TrafficRedList". Values other than the date
        /// spaces are not URL-encoded.
        /// </summary>
        private string GerarUrl(string placa, int? userId, string identificador, DateTime? dataIni, DateTime? dataFim, string placaCor, string veiculoCor, long? id = null)
        {
            string url = "";
            if (id.HasValue)
            {
                url += "&recno=" + id.ToString();
            }
            if (!string.IsNullOrWhiteSpace(placa))
            {
                url += "&PlateNumber=" + placa;
            }
            if (userId.HasValue)
            {
                url += "&CardID=" + userId.ToString();
            }
            // The emptiness test runs on the accent-stripped text, but the original identificador
            // is what gets sent.
            if (!string.IsNullOrWhiteSpace(Integrador.Utility.Util.RemoverAcentos(identificador)))
            {
                url += "&MasterOfCar=" + identificador;
            }
            if (dataIni.HasValue)
            {
                // Whole days only: the start keeps just the date with time 00:00:00, and the end
                // below uses 23:59:59. A record therefore covers the full first and last days.
                url += "&BeginTime=" + (dataIni.Value.Date + TimeSpan.Parse("00:00:00")).ToString("yyyy-MM-dd HH:mm:ss").Replace(" ", "%20");
            }

            if (dataFim.HasValue)
            {
                url += "&CancelTime=" + (dataFim.Value.Date + TimeSpan.Parse("23:59:59")).ToString("yyyy-MM-dd HH:mm:ss").Replace(" ", "%20");
            }
            else
            {
                // With no end date a fixed far-off end-of-year CancelTime is sent. Records without
                // an end therefore still carry a concrete expiry on the camera.
                url += "&CancelTime=" + new DateTime(2030, 12, 31).ToString("yyyy-MM-dd HH:mm:ss").Replace(" ", "%20");
            }

            if (!string.IsNullOrWhiteSpace(placaCor))
            {
                url += "&PlateColor=" + placaCor;
            }
            if (!string.IsNullOrWhiteSpace(veiculoCor))
            {
                url += "&VehicleColor=" + veiculoCor;
            }
            // Always sent, so every record written by this class is one whose match lets the
            // camera open the gate.
            url += "&AuthorityList.OpenGate=true";

            return url;
        }
        /// <summary>
        /// Adds a plate to the camera's TrafficRedList. Success means the response carried a
        /// positive RecNo, which is returned so the caller can update or remove the record later.
        /// Null is returned on failure or exception. The waitManager is stored so that
        /// TratarRespostaGravarEditarApagar can release the caller once the answer is handled.
        /// </summary>
        public int? InsertTrafficListRecord(string placa, int? userId, string identificador, DateTime? dataIni, DateTime? dataFim, string placaCor, string veiculoCor, ref WaitManager waitManager, int dispositivoIdLocal)
        {
            int? id = null;
            try
            {
                this.waitManager = waitManager;

                var urlComp = GetBaseUrl() + "/recordUpdater.cgi?action=insert&name=TrafficRedList" + GerarUrl(placa, userId, identificador, dataIni, dataFim, placaCor, veiculoCor);
                LogManager.Add(camera, LogTipo.LOG_SUCESSO, "Url para inserção de placa: " + urlComp);
                string resposta = Send(urlComp, null);
                id = GetRespostaId(resposta);

                // Runs only when Send did not throw. On an exception the catch below releases the
                // waitManager instead.
                TratarRespostaGravarEditarApagar((id != null && id > 0), "I", dispositivoIdLocal);
            }
            catch (Exception ex)
            {
                LogManager.Add(camera, LogTipo.LOG_ERRO, "Falha ao inserir placa: " + ex.Message + " ----- " + ex.StackTrace);
                if (this.waitManager != null)
                {
                    this.waitManager.Set();
                    this.waitManager = null;
                }
            }
            return id;
        }
        /// <summary>
        /// Updates the record identified by id with the same fields as an insert. Success is a
        /// response starting with "OK", which is case-sensitive, unlike SetCurrentTime's check.
        /// </summary>
        public void UpdateTrafficListRecord(long id, string placa, int? userId, string identificador, DateTime? dataIni, DateTime? dataFim, string placaCor, string veiculoCor, ref WaitManager waitManager, int dispositivoIdLocal)
        {

            try
            {
                this.waitManager = waitManager;

                var urlComp = GetBaseUrl() + "/recordUpdater.cgi?action=update&name=TrafficRedList" + GerarUrl(placa, userId, identificador, dataIni, dataFim, placaCor, veiculoCor, id);
                string resposta = Send(urlComp, null);
                LogManager.Add(camera, LogTipo.LOG_ERRO, "Retorno ao atualizar placa: " + resposta);
                TratarRespostaGravarEditarApagar(resposta.StartsWith("OK"), "U", dispositivoIdLocal);

            }
            catch (Exception ex)
            {
                LogManager.Add(camera, LogTipo.LOG_ERRO, "Falha ao atualizar placa: " + ex.Message + " ----- " + ex.StackTrace);
                if (this.waitManager != null)
                {
                    this.waitManager.Set();
                    this.waitManager = null;
                }
            }
        }
        /// <summary>
        /// Removes a record by its RecNo. Passing 0 as dispositivoIdLocal removes the plate from
        /// the camera without touching the local device-module row.
        /// </summary>
        public void RemoveTrafficListRecord(long id, int dispositivoIdLocal)
        {
            try
            {
                var urlComp = GetBaseUrl() + "/recordUpdater.cgi?action=remove&name=TrafficRedList" + "&recno=" + id.ToString();
                string resposta = Send(urlComp, null);

                if (dispositivoIdLocal != 0)
                    TratarRespostaGravarEditarApagar(resposta.StartsWith("OK"), "D", dispositivoIdLocal);
            }
            catch (Exception ex)
            {
                LogManager.Add(camera, LogTipo.LOG_ERRO, "Falha ao remover placa: " + ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Releases any waiting caller first, then records the outcome against the device-module
        /// row, then logs it. comando is "I", "U" or "D". Any other value still updates the row but
        /// logs nothing.
        /// </summary>
        private void TratarRespostaGravarEditarApagar(bool sucesso, string comando, int dispositivoIdLocal)
        {
            try
            {
                if (waitManager != null)
                {
                    // Cleared after Set so that a later operation without its own waitManager
                    // cannot signal the same waiter twice.
                    waitManager.Set();
                    waitManager = null;
                }

                using (var db = new IntegradorDbContext())
                using (var repo = new DispositivoModuloRepository(db))
                {
                    // The module is found by IP, port and type, with the stored port compared as
                    // text to camera.Porta. If no module matches, FirstOrDefault yields the
                    // default value for the module column.
                    var moduloId = db.Modulo.Where(x => x.ip == this.camera.Ip && x.porta.ToString() == this.camera.Porta && x.modulo_tipo_id == (int)this.camera.Tipo).Select(x => x.modulo).FirstOrDefault();
                    repo.AtualizarDispositivoModulo(dispositivoIdLocal, moduloId, comando, sucesso);
                }

                if (sucesso)
                {
                    if (comando == "I")
                        LogManager.Add(camera, LogTipo.LOG_SUCESSO, "Dispositivo cadastrado com sucesso");
                    else if (comando == "U")
                        LogManager.Add(camera, LogTipo.LOG_SUCESSO, "Dispositivo editado com sucesso");
                    else if (comando == "D")
                        LogManager.Add(camera, LogTipo.LOG_SUCESSO, "Dispositivo apagado com sucesso");
                }
                else if (comando == "I")
                    LogManager.Add(camera, LogTipo.LOG_ALERTA, "Não foi possível cadastrar o dispositivo");
                else if (comando == "U")
                    LogManager.Add(camera, LogTipo.LOG_ALERTA, "Não foi possível editar o dispositivo");
                else if (comando == "D")
                    LogManager.Add(camera, LogTipo.LOG_ALERTA, "Não foi possível apagar o dispositivo");
            }
            catch (Exception ex)
            {
                LogManager.Add(camera, LogTipo.LOG_ERRO, "Falha ao tratar resposta da camera: " + ex.Message + " ----- " + ex.StackTrace);
            }
        }
        /// <summary>
        /// Reads up to 10000 plate records from the camera and hands the raw reply to
        /// ParseTrafficListRecord. Failures are only logged.
        /// </summary>
        public void GetTrafficListRecord(bool apenasQuantidade = false, ComandoModulo comandoModulo = null)
        {
            try
            {
                // count=10000 caps the query. Records beyond that are not returned.
                var url = GetBaseUrl() + "/recordFinder.cgi?action=find&name=TrafficRedList&count=10000";
                string resposta = this.Send(url, null);

                ParseTrafficListRecord(resposta, apenasQuantidade, comandoModulo);
            }
            catch (Exception ex)
            {
                LogManager.Add(camera, LogTipo.LOG_ERRO, "Falha em GetTrafficListRecord: " + ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Opens two connections in turn. The first sends the attach request without credentials
        /// and reads until the camera closes the socket or the one-second receive timeout ends the
        /// copy. Its reply carries the Digest challenge used to build the Authorization header. The
        /// second connection repeats the request with that header and stays open. Events then
        /// arrive through the chain of BeginRead callbacks in ReadCallback_TCP1. Callers do not
        /// await this method, so it returns to them at its first await, and the connected state is
        /// only known later, when the callback sees the reply.
        /// </summary>
        private async Task<string> ListenEvents()
        {
            string strResult = string.Empty;

            try
            {
                var assynHeader = "";
                // This connection exists only to obtain the authentication challenge and is
                // disposed when the block ends. The persistent connection is the one created after
                // it.
                using (var tcp = new System.Net.Sockets.TcpClient(camera.Ip, int.Parse(this.camera.Porta)))
                using (var streamR = tcp.GetStream())
                {

                    // The short timeouts make the CopyTo below stop soon after the challenge
                    // arrives, instead of waiting for a connection that the camera might keep
                    // open.
                    tcp.SendTimeout = 500;
                    tcp.ReceiveTimeout = 1000;

                    StringBuilder headerBuilder = new StringBuilder();
                    // heartbeat=30 asks the camera to send a Heartbeat message every 30 seconds on
                    // this stream. ReadCallback_TCP1 uses those messages to keep reporting the
                    // module as LIGADO.
                    headerBuilder.AppendLine("GET /cgi-bin/eventManager.cgi?action=attach&codes=[All]&heartbeat=30 HTTP/1.1");
                    headerBuilder.AppendLine("Host: " + this.camera.Ip + ":" + this.camera.Porta);
                    headerBuilder.AppendLine("Connection: Keep-Alive");
                    headerBuilder.AppendLine();

                    byte[] send = Encoding.ASCII.GetBytes(headerBuilder.ToString());

                    await streamR.WriteAsync(send, 0, send.Length);
                    using (var memory = new MemoryStream())
                    {
                        // A synchronous copy is used because ReceiveTimeout only bounds synchronous
                        // reads. The timeout ends the copy with an IOException.
                        try
                        {
                            streamR.CopyTo(memory);
                        }
                        catch (IOException)
                        {
                        }
                        memory.Position = 0;
                        byte[] bytes = memory.ToArray();

                        var req = System.Text.Encoding.UTF8.GetString(bytes);

                        var httpDigestAuth = new HttpDigestAuth();

                        // The Digest header is computed from the challenge text in req. The URI
                        // given here must match the path requested on the second connection, or
                        // the camera rejects the response.
                        assynHeader = httpDigestAuth.getDigestHeader("GET", req, "/cgi-bin/eventManager.cgi", camera.Login, camera.Password);
                    }
                }

                // Kept in the field so that ReadCallback_TCP1, Reconectar and Desconectar all work
                // on this same socket. The previous socket is closed before it is replaced.
                this.tcp?.Close();
                this.tcp = new System.Net.Sockets.TcpClient(camera.Ip, int.Parse(this.camera.Porta));
                var stream = this.tcp.GetStream();

                using (var memory = new MemoryStream())
                {
                    StringBuilder headerBuilder = new StringBuilder();
                    headerBuilder.AppendLine("GET /cgi-bin/eventManager.cgi?action=attach&codes=[All]&heartbeat=30 HTTP/1.1");
                    // The header line produced by getDigestHeader goes straight after the request
                    // line. An empty value leaves a blank line there, which ends the HTTP header
                    // early.
                    headerBuilder.AppendLine(assynHeader);
                    headerBuilder.AppendLine("Host: " + this.camera.Ip + ":" + this.camera.Porta);
                    headerBuilder.AppendLine();

                    byte[] send = Encoding.ASCII.GetBytes(headerBuilder.ToString());
                    await stream.WriteAsync(send, 0, send.Length);

                    // A single buffer sized to the socket's receive buffer is passed as the async
                    // state. Every later read reuses it, and only the first intLength bytes of
                    // each read are meaningful.
                    byte[] arrBufferReceive = new byte[this.tcp.ReceiveBufferSize];
                    stream.BeginRead(arrBufferReceive, 0, arrBufferReceive.Length, ReadCallback_TCP1, arrBufferReceive);

                    // strResult is never filled, so this method always returns an empty string.
                    // Results are reported through logs and the conectado flag instead.
                    return (strResult);
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(camera, LogTipo.LOG_ERRO, "Falha ao conectar à câmera: " + ex.Message + " ----- " + ex.StackTrace);
                ModuloController.AddLogModuloStatus(camera, ModuloStatus.COM_FALHA, ex);
                // Any failure to open either connection falls into the retry loop in Reconectar.
                // That loop blocks the current thread until a later attempt succeeds.
                Reconectar();
            }

            return strResult;
        }
        /// <summary>
        /// Handles one chunk read from the event stream, then re-arms the next read. Each chunk is
        /// examined on its own. A message split across two reads is not joined, so an event whose
        /// JSON is cut in half does not match the patterns below.
        /// </summary>
        private void ReadCallback_TCP1(IAsyncResult result)
        {
            // Reads completing after the socket was closed or replaced land here. They are dropped
            // without re-arming, which ends this read chain.
            if (tcp == null || !tcp.Connected)
                return;

            NetworkStream stream = null;
            try
            {
                if (tcp.Connected)
                    stream = tcp.GetStream();
            }
            catch (Exception ex)
            {
                LogManager.Add(camera, LogTipo.LOG_ERRO, ex.Message + " ----- " + ex.StackTrace);
                return;
            }

            try
            {
                byte[] arrBufferReceive = result.AsyncState as byte[];
                // EndRead returns 0 when the camera closes the stream. That is handled as a lost
                // connection by the catch below, which starts the reconnect.
                int intLength = stream.EndRead(result);
                if (intLength == 0)
                    throw new IOException("Conexão encerrada pela câmera");
                byte[] arrReceived = new byte[intLength];
                for (int i = 0; i < intLength; i++)
                    arrReceived[i] = arrBufferReceive[i];

                string strReceived = System.Text.Encoding.UTF8.GetString(arrReceived);

                // Order matters here. The HTTP 200 OK reply to the attach takes this branch before the
                // Unauthorized, Heartbeat and event tests. It marks the link as connected and
                // starts a keep-alive task unless one is still running.
                if (strReceived.StartsWith("HTTP/") && strReceived.Contains(" 200 OK"))
                {
                    LogManager.Add(camera, LogTipo.LOG_SUCESSO, "Conectado à Câmera Intelbras");
                    ModuloController.AddLogModuloStatus(camera, ModuloStatus.LIGADO);
                    conectado = true;
                    // Started only after the camera accepts the attach, so the conectado flag that
                    // ends the keep-alive loop is already true.
                    KeepAlive();
                }
                else if (strReceived.Contains("Unauthorized"))
                {
                    LogManager.Add(camera, LogTipo.LOG_ALERTA, "Não foi possível conectar à Câmera Intelbras: " + strReceived + " " + Environment.NewLine + "Verifique as credenciais e reinicie o integrador para tentar conectar novamente");
                    ModuloController.AddLogModuloStatus(camera, ModuloStatus.COM_FALHA);
                    // Returns without re-arming the read. Nothing listens on this socket after
                    // this point, and no reconnect is attempted, matching the message that asks
                    // for a restart.
                    return;
                }
                else if(strReceived.Contains("Heartbeat"))
                {
                    // Heartbeats only refresh the module status and carry no event data.
                    ModuloController.AddLogModuloStatus(camera, ModuloStatus.LIGADO);
                }
                else
                {
                    try
                    {
                        // Only TrafficJunction pulses are handled. Every other event code falls
                        // through silently and the read is re-armed.
                        if (strReceived.Contains("Code=TrafficJunction;action=Pulse"))
                        {
                            // (?s) lets . span line breaks. The greedy match takes everything from
                            // the first "{" after "data=" to the last "}" in the chunk.
                            var json = System.Text.RegularExpressions.Regex.Match(strReceived, "(?s)(?<=data=)\\{.*\\}").Value;
                            if(!string.IsNullOrWhiteSpace(json))
                            {
                                LogManager.Add(camera, LogTipo.LOG_SUCESSO, "Chegada de Evento: " + json + "}");
                                var evento = JsonConvert.DeserializeObject<EventoTrafficJunction>(json);
                                // An event without a TrafficCar or without a plate is logged and
                                // ignored. No access event is recorded for it.
                                if(evento != null && !string.IsNullOrWhiteSpace(evento.TrafficCar?.PlateNumber))
                                {
                                    // Only passages for which the camera itself flagged the plate
                                    // as trusted are recorded. A TrafficCar with no WhiteList
                                    // throws here, and the catch below logs it as an unsupported
                                    // event.
                                    if (evento.TrafficCar.WhiteList.TrustCar == true)
                                    {
                                        LogManager.Add(camera, LogTipo.LOG_SUCESSO, "Passagem de veículo com placa " + evento.TrafficCar.PlateNumber);
                                        using (var db = new IntegradorDbContext())
                                        {
                                            // The output used is output number 1 of receiver
                                            // number 1 of this camera's module. Both the receiver
                                            // and the output must be active. If none matches, the
                                            // passage is still recorded but nothing is triggered.
                                            ReceptorSaida receptor = db.ReceptorSaida.Where(x => x.receptor.modulo_id == camera.ModuloId
                                                                                        && x.receptor.receptor_numero == 1 && x.ativo == true
                                                                                        && x.receptor.ativo == true
                                                                                        && x.numero == 1).FirstOrDefault();
                                            // The plate is looked up as the serial of an active
                                            // device of type 9 within the current condominium
                                            // scope. This is the same type used when plates are
                                            // audited against the camera list.
                                            Dispositivo dispositivoEvent = db.Dispositivo.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI).Where(x => x.serial == evento.TrafficCar.PlateNumber && x.tipo_id == 9 & x.ativo == true).FirstOrDefault();
                                            if (dispositivoEvent != null)
                                            {
                                                // The event is recorded before any output is
                                                // triggered, so a failure while triggering still
                                                // leaves the passage logged.
                                                EventoController.Add(null, 1, 9, evento.TrafficCar.PlateNumber, GetCamera().ModuloId, 1, "CAM", 1, DateTime.Now, true, camera);

                                                if (receptor != null)
                                                {

                                                    // An ordinary output is triggered only when an
                                                    // output action is configured and the output is not
                                                    // flagged for correspondence. Flagged outputs take
                                                    // the branch below instead.
                                                    if (receptor.receptor_saida_acionamento_id != null && !receptor.avisa_correspondencia) // aciona o acionamento comum
                                                    {
                                                        int TratarReceptor = ((int)receptor.receptor_saida_acionamento_id);
                                                        int id_local = dispositivoEvent.id_local;
                                                        bool isRestricao = false;

                                                        // isRestricao is passed as false, so this passage is
                                                        // treated as unrestricted. The resident, visitor and
                                                        // authorization ids come from the matched device.
                                                        AcionamentoController.AcionarSaida(TratarReceptor, id_local, isRestricao, null, dispositivoEvent.morador_id_local, dispositivoEvent.visitante_id_local, dispositivoEvent.autorizacao_acesso_id_local);

                                                    }
                                                }
                                                if(receptor != null && receptor.avisa_correspondencia) //caso seja module, aciona o módulo.
                                                {
                                                    // The resident-module row is matched on all three
                                                    // ids of the device. If no row is found or its
                                                    // userid is not numeric, TryParse fails and no
                                                    // correspondence is sent.
                                                    if(long.TryParse(db.MoradorModulo.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI).Where(x=> x.visitante_id_local == dispositivoEvent.visitante_id_local && x.autorizacao_acesso_id_local == dispositivoEvent.autorizacao_acesso_id_local && x.morador_id_local == dispositivoEvent.morador_id_local).FirstOrDefault()?.userid,out long visitanteId))
                                                        EventoController.TratarCorrespondecia(visitanteId, receptor.receptor_saida);
                                                }
                                            }
                                            else
                                            {
                                                // A plate the camera trusts but that has no active
                                                // device here is still recorded with the same
                                                // arguments, so the log shows the passage. No output
                                                // is triggered for it.
                                                LogManager.Add(camera, LogTipo.LOG_SUCESSO, "Passagem de veículo com placa não localizada para um dispositivo ativo: " + evento.TrafficCar?.PlateNumber);
                                                EventoController.Add(null, 1, 9, evento.TrafficCar.PlateNumber, GetCamera().ModuloId, 1, "CAM", 1, DateTime.Now, true, camera);
                                            }

                                            // Notifies connected SignalR clients after either
                                            // branch so that event lists refresh.
                                            IntegradorHub.AtualizarEventos();
                                        }
                                        

                                    }
                                    else
                                    {
                                        LogManager.Add(camera, LogTipo.LOG_SUCESSO, "Evento descartado pois não houve acionamento por parte da camera para a placa: " + evento.TrafficCar.PlateNumber);
                                    }
                                }
                                else
                                    LogManager.Add(camera, LogTipo.LOG_SUCESSO, "Evento nulo ou sem placa: " + json);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catches parsing and database failures for a single event, so one bad
                        // event does not stop the read chain below.
                        LogManager.Add(camera, LogTipo.LOG_ERRO, "Erro ao processar evento - evento não suportado: Evento - " + strReceived +  " --- Exceção - " + ex.Message + " ----- " + ex.StackTrace);
                    }
                }

                // The next read is armed only while the socket is still connected. Otherwise the
                // chain ends here and recovery depends on the keep-alive failing and calling
                // Reconectar.
                if (tcp.Connected)
                {
                    try
                    {
                        stream.BeginRead(arrBufferReceive, 0, arrBufferReceive.Length, ReadCallback_TCP1, arrBufferReceive);
                    }
                    catch (Exception ex)
                    {
                        // A failed BeginRead closes the socket. Reconectar can be reached from
                        // both this path and the one below. Its reconectando flag makes the second
                        // call return at once while the first is still looping.
                        try
                        {
                            tcp.Close();
                        }
                        catch (Exception exSocket)
                        {
                            LogManager.Add(camera, LogTipo.LOG_ERRO, "Falha ao fechar o socket: " + exSocket.Message + " ----- " + exSocket.StackTrace, DateTime.Now);
                            ModuloController.AddLogModuloStatus(camera, ModuloStatus.COM_FALHA, ex);
                            Reconectar();
                        }
                        conectado = false;
                        LogManager.Add(camera, LogTipo.LOG_ERRO, "Falha ao abrir leitura assíncrona: " + ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                        ModuloController.AddLogModuloStatus(camera, ModuloStatus.COM_FALHA, ex);
                        Reconectar();
                    }
                }
            }
            catch (Exception ex)
            {
                // Covers EndRead failures such as a reset connection. The status becomes COM_FALHA
                // and the reconnect loop starts on this callback's thread.
                LogManager.Add(camera, LogTipo.LOG_ERRO, "ERRO - Falha ao receber resposta: " + ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                ModuloController.AddLogModuloStatus(camera, ModuloStatus.COM_FALHA, ex);
                Reconectar();
            }
        }

        /// <summary>
        /// Método que desconecta a Camera
        /// </summary>
        private void Desconectar()
        {
            // Dropping the flag ends the keep-alive loop at its next check.
            conectado = false;
            try
            {
                tcp.GetStream().Close();
                tcp.Close();
                ModuloController.AddLogModuloStatus(camera, ModuloStatus.COM_FALHA);
            }
            catch (Exception ex)
            {
                LogManager.Add(camera, LogTipo.LOG_ERRO, "Falha ao encerrar conexão com a câmera Intelbras: " + ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Método que realiza o parse do TrafficListRecord
        /// </summary>
        /// <param name="dados">Recebe os dados da Intelbras</param>
        /// <param name="apenasQuantidade">Recebe se somente é necessária a quantidade de registros.</param>
        /// <param name="comandoModulo">Recebe o Comando do Módulo.</param>
        public void ParseTrafficListRecord(string dados, bool apenasQuantidade, ComandoModulo comandoModulo)
        {
            int numRegistros;
            try
            {
                if (int.TryParse(System.Text.RegularExpressions.Regex.Match(dados, "(?<=found=).+?(?=" + Environment.NewLine + ")").Value, out numRegistros))
                {
                    if (apenasQuantidade)
                    {
                        // The command result is "99-" followed by the count. Example: 240 plates
                        // give "99-240".
                        var mensagem = "99-" + numRegistros.ToString();
                        LogManager.Add(camera, LogTipo.LOG_SUCESSO, numRegistros.ToString() + " dispositivos cadastrados", DateTime.Now);
                        if (comandoModulo != null)
                        {
                            // The command reply is posted on a background task, so this method
                            // returns before the service has received it. Failures are only
                            // logged.
                            Task.Factory.StartNew(() =>
                            {
                                try
                                {
                                    WSAcessoV3 wsAcesso = new WSAcessoV3();
                                    // Status 2 together with the end time marks the command as
                                    // finished when it is posted.
                                    comandoModulo.status = 2;
                                    comandoModulo.resultado = mensagem;
                                    comandoModulo.dt_fim = DateTime.Now;
                                    var token = SincronizacaoDados.getToken();
                                    var o = new Request { token = GlobalVariables.Token, versao = GlobalVariables.VERSAO, data = DateTime.Now.ToString("s"), usuario = (GlobalVariables.PessoaLogada == null ? (int?)null : GlobalVariables.PessoaLogada.pessoa) };
                                    SincronizacaoDados.postComandoModulo(token, o, comandoModulo);
                                    comandoModulo = null;
                                }
                                catch (Exception ex)

                                {
                                    LogManager.Add(camera, LogTipo.LOG_ERRO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);

                                }
                            });

                        }
                    }
                    else
                    {
                        if (numRegistros == 0)
                        {
                            LogManager.Add(camera, LogTipo.LOG_SUCESSO, "0 registros lidos da Câmera");
                        }
                        else
                        {
                            // Parsing and upload run in the background. The caller cannot observe
                            // when they finish or whether they fail.
                            Task.Factory.StartNew(async () =>
                            {

                                string resposta = dados;

                                List<TrafficRecord> trafficRecord = new List<TrafficRecord>();
                                // Records are expected as records[0] to records[found-1]. A field
                                // missing from the reply is left as an empty string, because an
                                // unsuccessful Match returns an empty Value.
                                for (int i = 0; i < numRegistros; i++)
                                {
                                    TrafficRecord tr = new TrafficRecord();

                                    tr.BeginTime = System.Text.RegularExpressions.Regex.Match(resposta, "(?<=records\\[" + i.ToString() + "\\].BeginTime=).+?(?=" + Environment.NewLine + ")").Value;
                                    tr.CancelTime = System.Text.RegularExpressions.Regex.Match(resposta, "(?<=records\\[" + i.ToString() + "\\].CancelTime=).+?(?=" + Environment.NewLine + ")").Value;
                                    tr.CardID = System.Text.RegularExpressions.Regex.Match(resposta, "(?<=records\\[" + i.ToString() + "\\].CardID=).+?(?=" + Environment.NewLine + ")").Value;
                                    tr.CreateTime = System.Text.RegularExpressions.Regex.Match(resposta, "(?<=records\\[" + i.ToString() + "\\].CreateTime=).+?(?=" + Environment.NewLine + ")").Value;
                                    tr.DepartMent = System.Text.RegularExpressions.Regex.Match(resposta, "(?<=records\\[" + i.ToString() + "\\].DepartMent=).+?(?=" + Environment.NewLine + ")").Value;
                                    tr.MasterOfCar = System.Text.RegularExpressions.Regex.Match(resposta, "(?<=records\\[" + i.ToString() + "\\].MasterOfCar=).+?(?=" + Environment.NewLine + ")").Value;
                                    tr.PlateColor = System.Text.RegularExpressions.Regex.Match(resposta, "(?<=records\\[" + i.ToString() + "\\].PlateColor=).+?(?=" + Environment.NewLine + ")").Value;
                                    tr.PlateNumber = System.Text.RegularExpressions.Regex.Match(resposta, "(?<=records\\[" + i.ToString() + "\\].PlateNumber=).+?(?=" + Environment.NewLine + ")").Value;
                                    tr.PlateType = System.Text.RegularExpressions.Regex.Match(resposta, "(?<=records\\[" + i.ToString() + "\\].PlateType=).+?(?=" + Environment.NewLine + ")").Value;
                                    tr.RecNo = System.Text.RegularExpressions.Regex.Match(resposta, "(?<=records\\[" + i.ToString() + "\\].RecNo=).+?(?=" + Environment.NewLine + ")").Value;
                                    tr.TelephoneNumber = System.Text.RegularExpressions.Regex.Match(resposta, "(?<=records\\[" + i.ToString() + "\\].TelephoneNumber=).+?(?=" + Environment.NewLine + ")").Value;
                                    tr.VehicleColor = System.Text.RegularExpressions.Regex.Match(resposta, "(?<=records\\[" + i.ToString() + "\\].VehicleColor=).+?(?=" + Environment.NewLine + ")").Value;
                                    tr.VehicleType = System.Text.RegularExpressions.Regex.Match(resposta, "(?<=records\\[" + i.ToString() + "\\].VehicleType=).+?(?=" + Environment.NewLine + ")").Value;
                                    trafficRecord.Add(tr);
                                }

                                WSAcessoV3 wsAcesso = new WSAcessoV3();
                                // Each record is sent on its own, as its JSON form, keyed by the
                                // camera IP. A failure is logged and the loop continues with the
                                // next record.
                                foreach (var t in trafficRecord)
                                {
                                    try
                                    {
                                        var token = SincronizacaoDados.getToken();
                                        wsAcesso.gravarDadosDispositivos(GlobalVariables.Token, camera.Ip, t.ToString());

                                    }
                                    catch (Exception ex)
                                    {
                                        LogManager.Add(camera, LogTipo.LOG_ERRO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                                    }
                                }
                            });
                        }
                    }
                }
                else
                    LogManager.Add(camera, LogTipo.LOG_ALERTA, "Não foi possível ler os registros da Câmera");
            }
            catch (Exception ex)
            {
                LogManager.Add(camera, LogTipo.LOG_ERRO, "Falha em ParseTrafficListRecord: " + ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns the plates stored on the camera, up to 10000. The result is an empty list when
        /// the camera reports 0, and null when the count cannot be read or the request fails, so
        /// callers must tell the two apart.
        /// </summary>
        public List<TrafficRecord> GetPlatesInLpr()
        {
            try
            {
                var url = GetBaseUrl() + "/recordFinder.cgi?action=find&name=TrafficRedList&count=10000";
                string resposta = this.Send(url, null);

                int numRegistros;
                if (!int.TryParse(System.Text.RegularExpressions.Regex.Match(resposta, "(?<=found=).+?(?=" + Environment.NewLine + ")").Value, out numRegistros))
                {
                    LogManager.Add(camera, LogTipo.LOG_ALERTA, "Não foi possível ler os registros da Câmera");
                    return null;
                }
                else
                {
                    List<TrafficRecord> trafficRecord = new List<TrafficRecord>();
                    // Same index-by-index parsing as ParseTrafficListRecord. Missing fields become
                    // empty strings.
                    for (int i = 0; i < numRegistros; i++)
                    {
                        TrafficRecord tr = new TrafficRecord();

                        tr.BeginTime = System.Text.RegularExpressions.Regex.Match(resposta, "(?<=records\\[" + i.ToString() + "\\].BeginTime=).+?(?=" + Environment.NewLine + ")").Value;
                        tr.CancelTime = System.Text.RegularExpressions.Regex.Match(resposta, "(?<=records\\[" + i.ToString() + "\\].CancelTime=).+?(?=" + Environment.NewLine + ")").Value;
                        tr.CardID = System.Text.RegularExpressions.Regex.Match(resposta, "(?<=records\\[" + i.ToString() + "\\].CardID=).+?(?=" + Environment.NewLine + ")").Value;
                        tr.CreateTime = System.Text.RegularExpressions.Regex.Match(resposta, "(?<=records\\[" + i.ToString() + "\\].CreateTime=).+?(?=" + Environment.NewLine + ")").Value;
                        tr.DepartMent = System.Text.RegularExpressions.Regex.Match(resposta, "(?<=records\\[" + i.ToString() + "\\].DepartMent=).+?(?=" + Environment.NewLine + ")").Value;
                        tr.MasterOfCar = System.Text.RegularExpressions.Regex.Match(resposta, "(?<=records\\[" + i.ToString() + "\\].MasterOfCar=).+?(?=" + Environment.NewLine + ")").Value;
                        tr.PlateColor = System.Text.RegularExpressions.Regex.Match(resposta, "(?<=records\\[" + i.ToString() + "\\].PlateColor=).+?(?=" + Environment.NewLine + ")").Value;
                        tr.PlateNumber = System.Text.RegularExpressions.Regex.Match(resposta, "(?<=records\\[" + i.ToString() + "\\].PlateNumber=).+?(?=" + Environment.NewLine + ")").Value;
                        tr.PlateType = System.Text.RegularExpressions.Regex.Match(resposta, "(?<=records\\[" + i.ToString() + "\\].PlateType=).+?(?=" + Environment.NewLine + ")").Value;
                        tr.RecNo = System.Text.RegularExpressions.Regex.Match(resposta, "(?<=records\\[" + i.ToString() + "\\].RecNo=).+?(?=" + Environment.NewLine + ")").Value;
                        tr.TelephoneNumber = System.Text.RegularExpressions.Regex.Match(resposta, "(?<=records\\[" + i.ToString() + "\\].TelephoneNumber=).+?(?=" + Environment.NewLine + ")").Value;
                        tr.VehicleColor = System.Text.RegularExpressions.Regex.Match(resposta, "(?<=records\\[" + i.ToString() + "\\].VehicleColor=).+?(?=" + Environment.NewLine + ")").Value;
                        tr.VehicleType = System.Text.RegularExpressions.Regex.Match(resposta, "(?<=records\\[" + i.ToString() + "\\].VehicleType=).+?(?=" + Environment.NewLine + ")").Value;
                        trafficRecord.Add(tr);
                    }

                    return trafficRecord;
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(camera, LogTipo.LOG_ERRO, "Falha em GetTrafficListRecord: " + ex.Message + " ----- " + ex.StackTrace);
            }
            return null;

        }

        /// <summary>
        /// Método que encerra a comunicação GET com a Camera.
        /// </summary>
        public void Dispose()
        {
            if (conectado)
                Desconectar();
        }
    }
}
