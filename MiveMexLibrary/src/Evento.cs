using System;

namespace MiveMexLibrary
{
    /// <summary>
    /// An event read from a Guarita module: event type (hexadecimal digit), device type,
    /// serial, where it came in (receptor, its type and output) and when.
    /// </summary>
    public class Evento
    {
        public string Tipo { get; set; }
        public string Dispositivo { get; set; }
        public string Serial { get; set; }
        public string Unidade { get; set; }
        public string Bloco { get; set; }
        public int Receptor { get; set; }
        public string ReceptorTipo { get; set; }
        public string Saida { get; set; }
        public DateTime? Data { get; set; }
    }

    /// <summary>
    /// A credential as stored in a Guarita module.
    /// </summary>
    public class Dispositivo
    {
        public string Tipo { get; set; }
        public string Serial { get; set; }
        public string Contador { get; set; }
        public string Identificacao { get; set; }
        public string Marca { get; set; }
        public string Cor { get; set; }
        public string Placa { get; set; }
    }

    /// <summary>
    /// An access event of the IP fingerprint reader.
    /// </summary>
    public class EventoBiometria
    {
        public uint Serial { get; set; }
        public DateTime Data { get; set; }
        public int Tipo { get; set; }
        public int Receptor { get; set; }
        public string ReceptorTipo { get; set; }
        public string Saida { get; set; }
    }

    /// <summary>
    /// A user stored in the IP fingerprint reader.
    /// </summary>
    public class UsuarioBiometria
    {
        public uint UsuarioId { get; set; }
    }
}
