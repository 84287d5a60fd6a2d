using MiveMexLibrary.Model;
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Text;

namespace MiveMexLibrary
{
    /// <summary>
    /// Reading of the records the devices send, each given as the hexadecimal text of its bytes
    /// (two characters a byte), or as the text line of the controller.
    /// </summary>
    public static partial class IntegradorLib
    {
        /// <summary>
        /// A 16-byte Guarita event. Byte 0: event type in the high nibble, record type of the
        /// credential in the low nibble (5 for a fingerprint). Bytes 1-3: serial; a remote
        /// control (device type 1) has its 28-bit serial from byte 2 on, a fingerprint its id in
        /// bytes 6, 5, 4 (low byte first). Bytes 7-8: unit (hundreds, rest), byte 9: block from
        /// zero. Byte 10: device type in the high nibble, receptor from zero in the low nibble.
        /// Byte 11: output from zero. Bytes 12-15: seconds since 2000-01-01.
        /// </summary>
        public static Evento interpretarEvento(string hexadecimal)
        {
            byte[] b = Bytes(hexadecimal);
            int tipoDispositivo = b[10] >> 4;
            string serial;
            if (tipoDispositivo == 1)
                serial = hexadecimal.Substring(4, 7);
            else if (tipoDispositivo == 3 && (b[0] & 0x0F) == 5)
                serial = $"{b[6]:X2}{b[5]:X2}{b[4]:X2}";
            else
                serial = $"{b[1]:X2}{b[2]:X2}{b[3]:X2}";

            uint segundos = (uint)(b[12] << 24 | b[13] << 16 | b[14] << 8 | b[15]);
            return new Evento
            {
                Tipo = (b[0] >> 4).ToString("X"),
                Dispositivo = tipoDispositivo.ToString(),
                Serial = serial,
                Unidade = (b[7] * 100 + b[8]).ToString(),
                Bloco = (b[9] + 1).ToString(),
                Receptor = (b[10] & 0x0F) + 1,
                ReceptorTipo = ReceptorTipo(tipoDispositivo),
                Saida = (b[11] + 1).ToString(),
                Data = new DateTime(2000, 1, 1).AddSeconds(segundos)
            };
        }

        /// <summary>
        /// A 39-byte Guarita device record, laid out as the registration writes it: byte 0 type
        /// (high nibble; for a remote control the low nibble is the top of its serial), bytes 1-3
        /// serial, 4-5 counter (decimal for a fingerprint, hexadecimal otherwise), 6-7 unit, 8
        /// block from zero, 9 group, 10 receptors (bit 0 first), 11-28 identification, 30 vehicle
        /// make, 31 colour, 32-38 plate.
        /// </summary>
        public static Dispositivo interpretarDadosDispositivo(string hexadecimal)
        {
            byte[] b = Bytes(hexadecimal);
            int tipo = b[0] >> 4;
            long serial = (b[1] << 16) | (b[2] << 8) | b[3];
            if (tipo == 1)
                serial |= (long)(b[0] & 0x0F) << 24;
            int contador = (b[4] << 8) | b[5];
            return new Dispositivo
            {
                Tipo = tipo.ToString(),
                Serial = serial.ToString(tipo == 1 ? "X7" : "X6"),
                Contador = tipo == 5 ? contador.ToString() : contador.ToString("X4"),
                Identificacao = Encoding.ASCII.GetString(b, 11, 18),
                Marca = b[30].ToString(),
                Cor = b[31].ToString(),
                Placa = Encoding.ASCII.GetString(b, 32, 7).Trim()
            };
        }

        /// <summary>
        /// A 14-byte event of the IP fingerprint reader: bytes 0-3 user (card) number, 4-9 date
        /// and time (year from 2000, month, day, hour, minute, second), 10 event type, 11 door
        /// from zero.
        /// </summary>
        public static EventoBiometria InterpretarEventoBiometria(string hexadecimal)
        {
            byte[] b = Bytes(hexadecimal);
            return new EventoBiometria
            {
                Serial = (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]),
                Data = new DateTime(2000 + b[4], b[5], b[6], b[7], b[8], b[9]),
                Tipo = b[10],
                Receptor = 1,
                ReceptorTipo = "STR",
                Saida = (b[11] + 1).ToString()
            };
        }

        /// <summary>
        /// A 40-byte user record of the IP fingerprint reader; the user id is in bytes 0-3, as the
        /// registration writes it.
        /// </summary>
        public static UsuarioBiometria InterpretarUsuarioBiometria(string hexadecimal)
        {
            byte[] b = Bytes(hexadecimal);
            return new UsuarioBiometria { UsuarioId = (uint)(b[0] << 24 | b[1] << 16 | b[2] << 8 | b[3]) };
        }

        /// <summary>
        /// A real-time record of the controller: "time,pin,card,door,event,in/out,verify mode",
        /// followed by the zero bytes of the reading buffer.
        /// </summary>
        public static EventoIntelbrasControladora InterpretarEventoIntelbrasControladora(string linha)
        {
            string[] campos = linha.TrimEnd('\0', '\r', '\n', ' ').Split(',');
            return new EventoIntelbrasControladora
            {
                date = Campo(campos, 0),
                employee = Campo(campos, 1),
                card = Campo(campos, 2),
                doorNumber = Campo(campos, 3),
                eventType = Campo(campos, 4),
                entryStatus = Campo(campos, 5),
                verificationMode = Campo(campos, 6)
            };
        }

        /// <summary>
        /// A line of the controller's user table: "CardNo,Pin,Password,Group,StartTime,EndTime,
        /// SuperAuthorize"; the dates are yyyyMMdd, and 0 or blank means none.
        /// </summary>
        public static DispositivoIntelbrasControladora InterpretarDispositivoIntelbrasControladora(string linha)
        {
            string[] campos = linha.TrimEnd('\0', '\r', '\n', ' ').Split(',');
            return new DispositivoIntelbrasControladora
            {
                cartao = Campo(campos, 0),
                pin = Campo(campos, 1),
                senha = Campo(campos, 2),
                grupo = Campo(campos, 3),
                dtIni = Data(Campo(campos, 4)),
                dtFim = Data(Campo(campos, 5)),
                superAuthorize = Campo(campos, 6)
            };
        }

        private static string ReceptorTipo(int tipoDispositivo)
        {
            switch (tipoDispositivo)
            {
                case 1: return "TX";
                case 2: return "TA";
                case 3: return "CTW";
                case 6: return "TP";
                default: return "";
            }
        }

        private static byte[] Bytes(string hexadecimal)
        {
            return Enumerable.Range(0, hexadecimal.Length / 2)
                .Select(i => byte.Parse(hexadecimal.Substring(i * 2, 2), NumberStyles.HexNumber)).ToArray();
        }

        private static string Campo(string[] campos, int indice)
        {
            return indice < campos.Length ? campos[indice].Trim() : null;
        }

        private static DateTime? Data(string texto)
        {
            return DateTime.TryParseExact(texto, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime data) ? data : (DateTime?)null;
        }
    }
}
