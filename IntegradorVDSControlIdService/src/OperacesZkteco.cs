/*
 * Keeps process-wide state for devices in static lists: the registered devices, a queue of pending
 * commands, the device readings and a list of integers. Lookups return the first matching entry
 * and skip null entries. A command's id is drawn at random from 1 to 9999 and checked for
 * uniqueness against the ids already queued. A device then asks for its unsent commands by serial
 * number, and each one is flagged as sent by id. The class does no locking of its own.
 */
using MiveMex.Model;
using MiveMex.Model.Modulo;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IntegradorVDSControlIdService
{

    public static class OperacoesZkteco
    {
        public static List<ZkTecoRegistro> listZkTeco = new List<ZkTecoRegistro>();

        public static List<OperacaoZkteco> ListUltimoComando = new List<OperacaoZkteco>();

        public static List<LeituraEquipamentoZkteco> DeviceRecords = new List<LeituraEquipamentoZkteco>();

        public static  List<int> dispositivosParaEscrever = new List<int>();

        /// <summary>
        /// Returns the first device whose serial matches, or null; if serials repeat, the earliest
        /// entry wins.
        /// </summary>
        public static ZkTecoRegistro GetZkTecoFromSerial(string serialNumber)
        {
            return listZkTeco.FirstOrDefault(x => x != null && x.serial_number == serialNumber);
        }
        /// <summary>
        /// Each non-null entry must have a non-null modulo, because ModuloId is read without a null
        /// check and a null modulo makes the lookup throw.
        /// </summary>
        public static ZkTecoRegistro GetZkTecoFromModuloId(int modulo_id)
        {
            return listZkTeco.FirstOrDefault(x => x != null && x.modulo.ModuloId == modulo_id);
        }
        /// <summary>
        /// Flags only the first command with this id; an unknown id leaves the queue unchanged.
        /// </summary>
        public static void SetCommandEnviado(int command_id)
        {
            OperacaoZkteco comando = ListUltimoComando.Where(x => x != null && x.id_comando == command_id).FirstOrDefault();
            if (comando != null)
                comando.enviado = true;
        }
       
        /// <summary>
        /// Commands whose device is null drop out through the ?. check. The rest are returned
        /// newest first by dt_insert, and only those not yet flagged as sent are included.
        /// </summary>
        public static List<OperacaoZkteco> GetListComandoFromSN(string serial_number)
        {
            return ListUltimoComando.Where(x => x != null && x.device_zkTeco?.serial_number == serial_number && x.enviado == false).OrderByDescending(x => x.dt_insert).ToList();
        }
    }

    public class ZkTecoRegistro
    {
        public string serial_number { get; set; }
        public string registry_code { get; set; }
        public string ip_adress { get; set; }

        public IModulo modulo { get; set; }

        public ZkTecoRegistro(string serial_number, string registry_code, string ip_adress, IModulo modulo)
        {
            this.serial_number = serial_number;
            this.registry_code = registry_code;
            this.ip_adress = ip_adress;
            this.modulo = modulo;
        }

    }
    public class OperacaoZkteco
    {
        public OperacaoZkteco(ComandoZkteco operacao, ZkTecoRegistro device_zkTeco,
            object object_command, int dispositivo_id_local, int dispositivo_modulo_id_local, string ultima_operacao)
        {
            // Reading id_comando runs the lazy getter, which draws an id and stores it, so the id
            // is fixed at construction. It is checked only against commands already in
            // ListUltimoComando.
            this.id_comando = this.id_comando;
            this.operacao = operacao;
            this.device_zkTeco = device_zkTeco;
            this.object_command = object_command;
            this.dispositivo_id_local = dispositivo_id_local;
            this.dispositivo_modulo_id_local = dispositivo_modulo_id_local;
            this.ultima_operacao = ultima_operacao;

        }

        /// <summary>
        /// A command with no device credential behind it (a setting, an output, a read).
        /// </summary>
        public OperacaoZkteco(ComandoZkteco operacao, ZkTecoRegistro device_zkTeco, object object_command = null)
            : this(operacao, device_zkTeco, object_command, 0, 0, "")
        {
        }

        /// <summary>
        /// Stays null until id_comando is first read or set.
        /// </summary>
        private int? _idComando;

        public ComandoZkteco operacao { get; set; }

        public ZkTecoRegistro device_zkTeco { get; set; }

        public object object_command { get; set; }

        public int dispositivo_id_local { get; set; }

        public int dispositivo_modulo_id_local { get; set; }

        public string ultima_operacao { get; set; }

        /// <summary>
        /// Stays false until SetCommandEnviado finds this command by its id.
        /// </summary>
        public bool enviado { get; set; }

        /// <summary>
        /// Set from the local clock when the object is created; GetListComandoFromSN sorts on this
        /// value.
        /// </summary>
        public DateTime dt_insert { get; set; } = DateTime.Now;

        /// <summary>
        /// An id set explicitly is kept; otherwise the first read generates one, and later reads
        /// return that same value.
        /// </summary>
        public int id_comando
        {
            get
            {
                if (!_idComando.HasValue)
                {
                    // Gera um novo ID quando não foi informado
                    _idComando = GetIdCommand(OperacoesZkteco.ListUltimoComando
                        .Where(x => x != null)
                        .Select(x => x.id_comando)
                        .ToList());
                }
                return _idComando.Value;
            }
            set => _idComando = value;
        }

        /// <summary>
        /// Random.Next(1, 10000) excludes its upper bound, so draws fall in 1 to 9999. The loop
        /// repeats until it gets a value missing from idsExistentes; for example, if 42 is already
        /// taken, drawing 42 simply triggers another draw.
        /// </summary>
        private int GetIdCommand(List<int> idsExistentes)
        {
            int commanId = 0;
            Random rand = new Random();
            do
            {
                commanId = rand.Next(1, 10000);
            } while (idsExistentes.Contains(commanId));

            return commanId;
        }

    }

    /// <summary>
    /// Links one registered device to its lists of users, bio photos and templates; instances are
    /// held in DeviceRecords.
    /// </summary>
    public class LeituraEquipamentoZkteco
    {
        public ZkTecoRegistro device { get; set; }
        public List<User> listUsers { get; set; }
        public List<BioPhoto> listBioPhoto { get; set; }
        public List<TemplateV10> listBiometria { get; set; }
    }
}
