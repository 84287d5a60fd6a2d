/*
 * Opens serial and network readers for a module's receivers and reports a Hikvision terminal's
 * record counts back to the sync service. ConectarGPS and conectarQr read the module's active
 * receivers of one type, joined to their active outputs, from IntegradorDbContext, and open a
 * 9600-baud, 8N1 COM port for each output number. They register the resulting controllers in
 * GlobalVariables, which other code shares. EnviarQuantidadesHik totals a terminal's user list
 * into a result string and posts the command's outcome from a task started with
 * Task.Factory.StartNew.
 */
using MiveMex.Model.Modulo;
using Npgsql;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.SqlServer;
using Integrador.Utility;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using Integrador.Utility.Extension;
using MiveMex.WSAcesso;
using System.Windows;
using MiveMex.Support;
using Integrador.Sincronismo.Models;
using System.Net;
using MiveMex.Support.Config;
using CancellationTokenSource = System.Threading.CancellationTokenSource;
using Task = System.Threading.Tasks.Task;
using Timer = System.Threading.Timer;
using Integrador.Controller.Hikvision;
using Integrador.Controller.COMControllers;
using MiveMex.Model;
using MiveMex.Controller;
using System.IO.Ports;
using System.Net.Http;
using Newtonsoft.Json;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using MiveMex.Migrations;
using NmeaParser;
using ComandoModulo = Integrador.Sincronismo.Models.ComandoModulo;
using Modulo = MiveMex.DB.Model.Modulo;
using Request = Integrador.Sincronismo.Models.Request;

namespace Integrador.Controller
{
    public static partial class ModuloController
    {
        /// <summary>
        /// Builds a GPSController and an NMEA reader for each active output of an active "GPS"
        /// receiver on the module, with the port named "COM" plus the output number. ToList runs
        /// the query to the end before any port is touched, while the context is still open.
        /// </summary>
        public static void ConectarGPS(Modulo modulo)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                foreach (var receptor in dbContext.Receptor.Where(x => x.modulo_id == modulo.modulo)
                    .SelectMany(rec => dbContext.ReceptorSaida.Where(x => x.receptor_id == rec.receptor), (rec, recSai) => new { rec, recSai })
                    .Where(@t => @t.rec.ativo && @t.rec.receptor_tipo == "GPS" && @t.recSai.ativo).Select(@t => new { numero = @t.recSai.numero }).ToList())
                {

                    // The device is typed RFID even though it serves GPS, and GPSController
                    // receives it as is.
                    COMDevice device = new COMDevice
                    {
                        BaudRate = 9600,
                        Databits = 8,
                        Parity = Parity.None,
                        Port = "COM" + receptor.numero,
                        Stopbits = StopBits.One,
                        Type = COMDevice.COMType.RFID
                    };

                    // Each output replaces the shared controller, so with several GPS outputs only
                    // the last one stays in GlobalVariables.GpsController.
                    GlobalVariables.GpsController = new GPSController(device);


                    // A second reader on the same port and baud rate feeds NMEA sentences to
                    // device_NmeaMessageReceived. OpenAsync is not awaited; the outcome is logged
                    // when the open completes, so a failure is logged instead of "Conectado".
                    var device2 = new SerialPortDevice(new SerialPort(device.Port, device.BaudRate));
                    // The handler is attached before opening, so no sentence received right after
                    // the port opens is missed.
                    device2.MessageReceived += device_NmeaMessageReceived;
                    device2.OpenAsync().ContinueWith(t => LogManager.Add(null, t.IsFaulted ? LogTipo.ERRO : LogTipo.INTEGRACAO, t.IsFaulted ? $"GPS na saida COM{receptor.numero}- Erro ao conectar: {t.Exception.GetBaseException().Message}" : $"GPS na saida COM{receptor.numero}- Conectado"));
                }
            }
        }


        /// <summary>
        /// Turns the terminal's user list into the command result and posts it. A null list means
        /// the read failed, and the command is posted with status 3 and no result.
        /// </summary>
        public static void EnviarQuantidadesHik(List<HikvisionFacialController.UserInfo> listaUsuarios, ComandoModulo comandoModulo)
        {
            if (listaUsuarios != null)
            {
                // Only users whose userType is "normal" are counted. The query is deferred, so
                // each of the four aggregates below filters listaUsuarios again.
                var usuarios = listaUsuarios.Where(x => x.userType == "normal");

                var qtUsuarios = usuarios.Count();
                var qtFaciais = usuarios.Sum(x => x.numOfFace);
                var qtBiometrias = usuarios.Sum(x => x.numOfFP);
                var qtCartoes = usuarios.Sum(x => x.numOfCard);

                // Fields are code-value pairs joined by "|". For example, 10 users with 4 cards, 6
                // fingerprints and 8 faces give "0-10|3-4|5-6|11-8".
                string resultado = "0-" + qtUsuarios.ToString() + "|3-" + qtCartoes.ToString() + "|" +
                    "5-" + qtBiometrias.ToString() + "|11-" + qtFaciais.ToString();

                LogManager.Add(null, LogTipo.INTEGRACAO, $@"Usuários: " + qtUsuarios.ToString() + ", Cartões: " + qtCartoes.ToString() + ", Biometrias: " + qtBiometrias.ToString()
                + ", Faciais: " + qtFaciais.ToString());

                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // This is the same object as comandoModulo, not a copy, so status,
                        // resultado and dt_fim also change on the caller's command.
                        var comandoWithId = comandoModulo;
                        WSAcessoV3 wsAcesso = new WSAcessoV3();
                        // Status 2 is the success path here, paired with the result string. The
                        // failure branch uses 3.
                        comandoWithId.status = 2;
                        comandoWithId.resultado = resultado;
                        comandoWithId.dt_fim = DateTime.Now;
                        // The token passed to postComandoModulo comes from getToken, while
                        // request.token is taken from GlobalVariables.Token.
                        string token = SincronizacaoDados.getToken();

                        Request request = new Request();
                        request.token = GlobalVariables.Token;
                        request.versao = GlobalVariables.VERSAO;
                        request.data = DateTime.Now.ToString("s");
                        request.usuario = GlobalVariables.PessoaLogada?.pessoa;
                        using (IntegradorDbContext dbContext = new IntegradorDbContext())
                        {
                            // Sends at most one configuration, from the first Condominio row,
                            // marked as principal. An empty table sends an empty list.
                            var configuracoes = new List<ConfigCondominio>();
                            var condominio = dbContext.Condominio.FirstOrDefault();
                            if (condominio != null)
                            configuracoes.Add(new ConfigCondominio()
                            {
                                condominio = condominio.condominio,
                                controle_vagas = condominio.controle_vagas_ativo,
                                principal = true
                            });
                            request.configuracao = configuracoes;
                        }
                        SincronizacaoDados.postComandoModulo(token, request, comandoWithId);
                    }
                    catch (Exception e)
                    {
                        // Any exception in the task, including from getToken or the post, is only
                        // logged, so the command stays unreported.
                        LogManager.Add(null, LogTipo.ERRO, e.Message + " ----- " + e.StackTrace, DateTime.Now);
                    }
                }).DoNotAwait();
                return;
            }
            else
            {
                // With no list there is nothing to count, so only the failure status and end time
                // are set. request.configuracao is never filled on this path.
                LogManager.Add(null, LogTipo.ALERTA, $@"Falha ao ler número de registros do terminal hikvision");
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        var comandoWithId = comandoModulo;
                        WSAcessoV3 wsAcesso = new WSAcessoV3();
                        comandoWithId.status = 3;
                        comandoWithId.dt_fim = DateTime.Now;
                        string token = SincronizacaoDados.getToken();



                        Request request = new Request();
                        request.token = GlobalVariables.Token;
                        request.versao = GlobalVariables.VERSAO;
                        request.data = DateTime.Now.ToString("s");
                        request.usuario = GlobalVariables.PessoaLogada?.pessoa;

                        SincronizacaoDados.postComandoModulo(token, request, comandoWithId);
                    }
                    catch (Exception e)
                    {
                        LogManager.Add(null, LogTipo.ERRO, e.Message + " ----- " + e.StackTrace, DateTime.Now);
                    }
                }).DoNotAwait();
            }
        }




        /// <summary>
        /// Registers the module as a QR server and opens one QRCodeController per active output of
        /// an active "QR" receiver. This only happens when the module's IP belongs to this machine.
        /// Any exception, including a failed host lookup, is logged and ends the setup.
        /// </summary>
        public static void conectarQr(Modulo modulo)
        {
            try
            {

                using (IntegradorDbContext dbContext = new IntegradorDbContext())
                {
                    // The Servidor is built once and shared by every controller created in the
                    // loop below.
                    Servidor servidor = new Servidor(modulo.ip, modulo.modulo, true);

                    // Readers are opened only for a module that has none yet, so calling this
                    // again for the same module opens nothing twice.
                    bool semLeitores = GlobalVariables.listQrCodeController == null || !GlobalVariables.listQrCodeController.Any(x => x.GetServidor().ModuloId == modulo.modulo);
                    foreach (var receptor in dbContext.Receptor.Where(x => x.modulo_id == modulo.modulo)
                        .SelectMany(rec => dbContext.ReceptorSaida.Where(x => x.receptor_id == rec.receptor), (rec, recSai) => new { rec, recSai })
                        .Where(@t => @t.rec.ativo && @t.rec.receptor_tipo == "QR" && @t.recSai.ativo).Select(@t => new { numero = @t.recSai.numero }).ToList())
                    {
                        // Compares the module's IP with this host's resolved addresses as strings.
                        // A module whose IP belongs to another machine gets no port opened here.
                        // The lookup runs again for each output.
                        if (Dns.GetHostEntry(Dns.GetHostName()).AddressList.Select(x => x.ToString()).ToList().Contains(modulo.ip))
                        {

                            COMDevice device = new COMDevice
                            {
                                BaudRate = 9600,
                                Databits = 8,
                                Parity = Parity.None,
                                Port = "COM" + receptor.numero.ToString(),
                                Stopbits = StopBits.One,
                                Type = COMDevice.COMType.QRD_CPV
                            };

                            

                            // The server is added to listQrCode once per module id, and the list
                            // is created on first use.
                            if (GlobalVariables.listQrCode == null || !GlobalVariables.listQrCode.Any(x => x.ModuloId == servidor.ModuloId))
                            {
                                if (GlobalVariables.listQrCode == null)
                                {
                                    GlobalVariables.listQrCode = new List<Servidor>();
                                }
                                GlobalVariables.listQrCode.Add(servidor);
                            }

                            // Each active QR output gets its own controller and port.
                            if (semLeitores)
                            {
                                // GlobalVariables.QrCodeController is left pointing at the last
                                // controller created, and the list keeps all of them.
                                GlobalVariables.QrCodeController = new QRCodeController(servidor, device);
                                if (GlobalVariables.listQrCodeController == null)
                                {
                                    GlobalVariables.listQrCodeController = new List<QRCodeController>();
                                }

                                GlobalVariables.listQrCodeController.Add(GlobalVariables.QrCodeController);

                                // KeepAlive is called only after the controller is in the shared
                                // list.
                                GlobalVariables.QrCodeController.KeepAlive();
                            }
                        }
                    }
                }

            }
            catch (Exception e)
            {
                // The error message names a server-type module setup and includes the stack trace.
                LogManager.Add(null, LogTipo.ERRO, $"Erro ao configurar módulo do tipo servidor: {e.Message}------{e.StackTrace}");
            }
        }
    }
}
