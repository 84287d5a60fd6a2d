/*
 * Six IModulo implementations, one per device kind, each pinning its Tipo to one ModuloTipo
 * through a read-only property. Otherwise they hold address, port, module id and status data,
 * filled partly by the constructor and partly by assignment later. Members no constructor takes,
 * such as Status, keep their defaults (null, false or zero) until set. Only BiometriaIp and
 * ControladoraCatraca derive anything: a model type from a model name, and the exit outputs per
 * direction from an output list.
 */
using MiveMex.NamedPipeModels;
using System.Linq;

namespace MiveMex.Model.Modulo
{
    /// <summary>
    /// DeviceId is kept apart from ModuloId. Modelo is not a constructor argument, so GetModeloTipo
    /// returns null until Modelo is assigned.
    /// </summary>
    public class BiometriaIp : IModulo
    {
        public int DeviceId { get; set; }

        public Enumeration.ModuloTipo Tipo => Enumeration.ModuloTipo.BIOMETRIA;
        public string Ip { get; set; }
        public string Porta { get; set; }
        public Enumeration.ModuloStatus Status { get; set; }
        public bool ValidacaoOnline { get; set; }
        public int ModuloId { get; set; }
        public bool CartaoVirtual { get; set; }
        public string ServidorIp { get; set; }
        public int? ServidorPorta { get; set; }
        public string Modelo { get; set; }

        public enum ModeloTipo
        {
            ANSI,
            UNICODE,
            Face
        }       

        public BiometriaIp(int deviceId, string ip, string porta, int moduloId, bool cartaoVirtual)
        {
            DeviceId = deviceId;
            Ip = ip;
            Porta = porta;
            CartaoVirtual = cartaoVirtual;
            ModuloId = moduloId;
        }

        /// <summary>
        /// Matching is exact and case-sensitive against two fixed lists. "VF30-N" gives UNICODE and
        /// "T5A" gives ANSI, while "t5a", "T5A " or any unlisted name gives null, the same as a
        /// null or blank Modelo.
        /// </summary>
        public ModeloTipo? GetModeloTipo()
        {
            if (string.IsNullOrWhiteSpace(Modelo))
                return null;

            if (new string[] { "VF30-N", "P7A+-N" }.Contains(Modelo))
                return ModeloTipo.UNICODE;

            if (new string[] { "T5A-N", "M5A-N", "T5A" }.Contains(Modelo))
                return ModeloTipo.ANSI;

            return null;
        }
    }

    /// <summary>
    /// The constructor keeps the full output list and also picks four shortcut outputs from it
    /// once; later changes to the list do not update the shortcuts.
    /// </summary>
    public class ControladoraCatraca : IModulo
    {
        public Enumeration.ModuloTipo Tipo => Enumeration.ModuloTipo.CATRACA;
        public string Ip { get; set; }
        public string Porta { get; set; }
        public Enumeration.ModuloStatus Status { get; set; }
        public bool ValidacaoOnline { get; set; }
        public int ModuloId { get; set; }
        public int Indice { get; set; }
        public bool ControlaAtestados { get; set; }
        public string TipoControle { get; set; }
        public string ModoCatraca { get; set; }
        public DB.Model.ReceptorSaida ReceptorSaidaEntrada { get; set; }
        public DB.Model.ReceptorSaida ReceptorSaidaSaida { get; set; }
        public DB.Model.ReceptorSaida ReceptorSaidaAmbos { get; set; }
        public DB.Model.ReceptorSaida ReceptorSaidaCofre { get; set; }
        /// <summary>
        /// Not a constructor argument, so it is false until assigned.
        /// </summary>
        public bool controlaDoisSentidos { get; set; }
        public string ServidorIp { get; set; }
        public int? ServidorPorta { get; set; }

        public System.Collections.Generic.List<DB.Model.ReceptorSaida> ListaReceptoresSaidas { get; set; }

        public ControladoraCatraca(string ip, string porta, bool validacaoOnline, int moduloId, int indice, bool controlaAtestados, string tipoControle, string modoCatraca, System.Collections.Generic.List<DB.Model.ReceptorSaida> listaReceptoresSaidas)
        {
            Ip = ip;
            Porta = porta;
            ValidacaoOnline = validacaoOnline;
            ModuloId = moduloId;
            Indice = indice;
            ControlaAtestados = controlaAtestados;
            TipoControle = tipoControle;
            ModoCatraca = modoCatraca;
            ListaReceptoresSaidas = listaReceptoresSaidas;
            // Each shortcut is the first entry, in list order, that is active and matches
            // direction and cofre exactly, or null when none does. Directions compare as exact
            // strings, so "e" never matches "E". A null list throws ArgumentNullException here.
            ReceptorSaidaEntrada = listaReceptoresSaidas.FirstOrDefault(x => x.direcao == "E" && !x.cofre && x.ativo);
            ReceptorSaidaSaida = listaReceptoresSaidas.FirstOrDefault(x => x.direcao == "S" && !x.cofre && x.ativo);
            ReceptorSaidaAmbos = listaReceptoresSaidas.FirstOrDefault(x => x.direcao == "A" && !x.cofre && x.ativo);
            // The cofre shortcut only takes direction "S", so an active cofre output with
            // direction "E" or "A" lands in none of the four shortcuts.
            ReceptorSaidaCofre = listaReceptoresSaidas.FirstOrDefault(x => x.direcao == "S" && x.cofre && x.ativo);                   
        }
    }

    public class Guarita : IModulo
    {
        public Enumeration.ModuloTipo Tipo => Enumeration.ModuloTipo.GUARITA;
        public string Ip { get; set; }
        public string Porta { get; set; }
        public bool AtualizarReceptores { get; set; }
        public Enumeration.ModuloStatus Status { get; set; }
        public bool ValidacaoOnline { get; set; }
        public int ModuloId { get; set; }
        public string ServidorIp { get; set; }
        public int? ServidorPorta { get; set; }

        /// <summary>
        /// Credential type codes of the Guarita protocol (the same numbers as TipoDispositivo).
        /// </summary>
        public enum Dispositivo : byte
        {
            controleRemoto = 1,
            tag = 2,
            ficha = 3,
            tagMoto = 4,
            biometria = 5,
            /// <summary>
            /// No member has the value 6; casting 6 to Dispositivo still compiles and yields an
            /// unnamed value.
            /// </summary>
            senha = 7,
        }

        public Guarita(string ip, string porta, int moduloId, bool atualizarReceptores, bool validacaoOnline)
        {
            this.Ip = ip;
            this.Porta = porta;
            this.ModuloId = moduloId;
            AtualizarReceptores = atualizarReceptores;
            ValidacaoOnline = validacaoOnline;
        }
    }

    /// <summary>
    /// ValidacaoOnline stays false and ServidorIp null unless assigned after construction.
    /// </summary>
    public class ImpressoraIp : IModulo
    {
        public Enumeration.ModuloTipo Tipo => Enumeration.ModuloTipo.IMPRESSORA;
        public string Ip { get; set; }
        public string Porta { get; set; }
        public Enumeration.ModuloStatus Status { get; set; }
        public bool ValidacaoOnline { get; set; }
        public Enumeration.ImpressoraModelo ImpressoraModelo { get; set; }
        public int ModuloId { get; set; }
        public string ServidorIp { get; set; }
        public int? ServidorPorta { get; set; }

        public ImpressoraIp(string ip, string porta, int moduloId, Enumeration.ImpressoraModelo impressoraModelo)
        {
            this.Ip = ip;
            this.Porta = porta;
            this.ModuloId = moduloId;
            this.ImpressoraModelo = impressoraModelo;
        }
    }

    /// <summary>
    /// ServidorIp and ServidorPorta are the local address AsynchronousSocketListenerLeitorCodBarras
    /// binds to. Ip is compared with the remote address of incoming connections to route their
    /// messages.
    /// </summary>
    public class LeitorCodBarras : IModulo
    {
        public Enumeration.ModuloTipo Tipo => Enumeration.ModuloTipo.LEITOR_COD_BARRAS;
        public string Ip { get; set; }
        public string Porta { get; set; }
        public Enumeration.ModuloStatus Status { get; set; }
        public bool ValidacaoOnline { get; set; }
        public int ModuloId { get; set; }
        public string ServidorIp { get; set; }
        public int? ServidorPorta { get; set; }

        public LeitorCodBarras(string ip, string porta, int moduloId, string servidorIp, int? servidorPorta)
        {
            this.Ip = ip;
            this.Porta = porta;
            this.ModuloId = moduloId;
            ServidorIp = servidorIp;
            ServidorPorta = servidorPorta;
        }
    }

    public class Servidor : IModulo
    {
        public Enumeration.ModuloTipo Tipo => Enumeration.ModuloTipo.SERVIDOR;
        public string Ip { get; set; }
        public string Porta { get; set; }
        public Enumeration.ModuloStatus Status { get; set; }
        public bool ValidacaoOnline { get; set; }
        public int ModuloId { get; set; }
        public bool Ativo { get; set; }
        public string ServidorIp { get; set; }
        public int? ServidorPorta { get; set; }

        /// <summary>
        /// Parameterless constructor for filling properties by assignment; the other constructor
        /// leaves Porta null.
        /// </summary>
        public Servidor()
        {

        }

        public Servidor(string ip, int moduloId, bool ativo)
        {
            this.Ip = ip;
            this.ModuloId = moduloId;
            Ativo = ativo;
        }
    }
}
