using Integrador.Connectivity.SignalR.Hub;
using MiveMex.DB;
using MiveMex.DB.Utility;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo.Motorola;
using MiveMex.Support;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Serialization;
using System.Threading;

namespace Integrador.Controller.Motorola
{
    using ModuloStatus = MiveMex.Enumeration.ModuloStatus;

    /// <summary>
    /// Plate-reading camera (module type 150) over HTTP with the module's login. GetVehiclePlate
    /// asks the camera for a plate's reads, Events polls the recent reads (answers as GetVehiclePlates,
    /// one ItemPlaca a read) and hands each new plate to the access decision, as the Intelbras camera's
    /// passages are; the status is logged from whether the camera answers.
    /// </summary>
    public class MotorolaCameraController : IDisposable
    {
        private readonly MotorolaCamera camera;
        private CancellationTokenSource tokenSource;
        private readonly HashSet<string> leiturasTratadas = new HashSet<string>();
        // a câmera responde com a raiz <config> (da qual as classes configXxx saíram); um só serializador,
        // que o construtor com raiz gera um assembly a cada chamada
        private static readonly XmlSerializer LEITOR_PLACAS = new XmlSerializer(typeof(GetVehiclePlates), new XmlRootAttribute("config") { Namespace = "http://www.ipc.com/ver10" });

        public MotorolaCameraController(MotorolaCamera camera)
        {
            this.camera = camera;
        }

        public MotorolaCamera GetCamera()
        {
            return camera;
        }

        private string Get(string path)
        {
            var request = (HttpWebRequest)WebRequest.Create("http://" + camera.Ip + ":" + camera.Porta + path);
            request.Timeout = 5000;
            request.Credentials = new NetworkCredential(camera.Login, camera.Password);
            using (var response = (HttpWebResponse)request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>Reads the camera's record of a plate; a camera that answers is marked connected.</summary>
        public string GetVehiclePlate(string plate)
        {
            try
            {
                var resposta = Get("/api/plates?plate=" + Uri.EscapeDataString(plate));
                LogManager.AddLogModuloStatus(camera, ModuloStatus.CONECTADO, null);
                return resposta;
            }
            catch (Exception ex)
            {
                LogManager.AddLogModuloStatus(camera, ModuloStatus.DESCONECTADO, ex);
                return null;
            }
        }

        /// <summary>Polls the camera's recent plate reads every 5 seconds until Dispose.</summary>
        public void Events()
        {
            string leituras = null;
            tokenSource = ModuloConexao.Monitorar(tokenSource, camera, 5000, () => leituras = Get("/api/events"), () => TratarLeituras(leituras));
        }

        /// <summary>The reads of the answer not yet handled (by keyId, or plate and time), each one to TratarPlaca.</summary>
        private void TratarLeituras(string xml)
        {
            if (string.IsNullOrWhiteSpace(xml) || !xml.TrimStart().StartsWith("<")) return;
            GetVehiclePlates resposta;
            using (var leitor = new StringReader(xml))
                resposta = (GetVehiclePlates)LEITOR_PLACAS.Deserialize(leitor);
            foreach (var item in resposta.vehiclePlates?.item ?? new ItemPlaca[0])
            {
                if (string.IsNullOrWhiteSpace(item.carPlateNumber) || !leiturasTratadas.Add(item.keyId ?? item.carPlateNumber + item.beginTime)) continue;
                if (leiturasTratadas.Count > 1000) leiturasTratadas.Clear();
                TratarPlaca(item.carPlateNumber);
            }
        }

        /// <summary>
        /// A plate read: the active vehicle (credential type 9) is decided at output 1 of receptor 1 of the
        /// camera's module and, when released, that output's linked output is triggered. Stored as event 1
        /// when released, 167 for an inactive vehicle, 30 for an unknown plate.
        /// </summary>
        private void TratarPlaca(string leitura)
        {
            try
            {
                var placa = leitura.Trim().Replace("-", "").Replace(" ", "").ToUpperInvariant();
                using (var db = new IntegradorDbContext())
                {
                    var dispositivo = db.Dispositivo.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI)
                        .Where(x => x.tipo_id == 9 && x.serial.Trim().Replace("-", "").Replace(" ", "").ToUpper() == placa).OrderBy(x => x.ativo ? 0 : 1).FirstOrDefault();
                    var receptorSaida = db.ReceptorSaida.FirstOrDefault(x => x.receptor.modulo_id == camera.ModuloId && x.receptor.receptor_numero == 1 && x.numero == 1 && x.ativo && x.receptor.ativo);
                    bool liberado = dispositivo != null && dispositivo.ativo && receptorSaida != null
                        && AcessoController.AutorizarAcesso(dispositivo.id_local, receptorSaida.receptor_saida, ModuloTipo.MOTOROLA_CAMERA, camera, null, true);
                    int? tipoEvento = dispositivo == null ? 30 : !dispositivo.ativo ? 167 : liberado ? 1 : (int?)null;
                    if (tipoEvento != null)
                    {
                        EventoController.Add(null, tipoEvento, 9, dispositivo?.serial ?? placa, camera.ModuloId, 1, "CAM", 1, DateTime.Now, true, camera);
                        IntegradorHub.AtualizarEventos();
                    }
                    if (liberado && receptorSaida.receptor_saida_acionamento_id != null)
                        AcionamentoController.AcionarSaida(receptorSaida.receptor_saida_acionamento_id.Value, dispositivo.id_local, false, null, dispositivo.morador_id_local, dispositivo.visitante_id_local, dispositivo.autorizacao_acesso_id_local);
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(camera, LogTipo.ERRO, "Erro ao tratar placa " + leitura + ": " + ex.Message + " ----- " + ex.StackTrace);
            }
        }

        public bool SetDateAndTime(DateTime dataHora)
        {
            try
            {
                Get("/api/datetime?value=" + Uri.EscapeDataString(dataHora.ToString("yyyy-MM-ddTHH:mm:ss")));
                return true;
            }
            catch (Exception ex)
            {
                LogManager.Add(camera, LogTipo.EXCECAO, "Erro ao definir data e hora: " + ex.Message);
                return false;
            }
        }

        public void Dispose()
        {
            tokenSource?.Cancel();
        }
    }
}
