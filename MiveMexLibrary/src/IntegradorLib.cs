using System;
using System.Globalization;

namespace MiveMexLibrary
{
    /// <summary>
    /// Card number conversions between the forms the devices use. A 26-bit Wiegand card has an
    /// 8-bit facility code and a 16-bit number; its printed form is 8 digits, the facility code
    /// in 3 and the number in 5 ("12345678" is facility 123, number 45678). Readers give the same
    /// card as 24-bit hexadecimal (facility then number, "7BB26E"); Control iD controllers store
    /// it as facility * 2^32 + number.
    /// </summary>
    public static partial class IntegradorLib
    {
        /// <summary>
        /// Printed Wiegand form to hexadecimal: "12345678" gives "7bb26e".
        /// </summary>
        public static string ConverterDeWiegand(string wiegand)
        {
            ParseWiegand(wiegand, out long facility, out long numero);
            return ((facility << 16) | numero).ToString("x");
        }

        /// <summary>
        /// Hexadecimal form to the printed Wiegand form: "7bb26e" gives "12345678". Only the low
        /// 24 bits count.
        /// </summary>
        public static string ConverterParaWiegand(string hexadecimal)
        {
            long valor = long.Parse(hexadecimal.Trim(), NumberStyles.HexNumber) & 0xFFFFFF;
            return FormatarWiegand(valor >> 16, valor & 0xFFFF);
        }

        /// <summary>
        /// Printed Wiegand form to the Control iD card value: "12345678" gives 123 * 2^32 + 45678.
        /// </summary>
        public static long ConverterDeWiegandControlId(string wiegand)
        {
            ParseWiegand(wiegand, out long facility, out long numero);
            return (facility << 32) + numero;
        }

        /// <summary>
        /// Control iD card value to the printed Wiegand form; the inverse of
        /// ConverterDeWiegandControlId.
        /// </summary>
        public static string ConverterParaWiegandControlId(string cardValue)
        {
            ulong valor = ulong.Parse(cardValue.Trim());
            return FormatarWiegand((long)(valor >> 32), (long)(valor & 0xFFFFFFFF));
        }

        /// <summary>
        /// Printed Wiegand form to the number as the Virdi terminals send it: the two bytes of the
        /// number in hexadecimal, low byte first ("12345678": number 45678 = 0xB26E gives "6EB2").
        /// The caller appends the facility code.
        /// </summary>
        public static string ConverterDeWiegandVirdi(string wiegand)
        {
            ParseWiegand(wiegand, out long facility, out long numero);
            return (numero & 0xFF).ToString("X2") + ((numero >> 8) & 0xFF).ToString("X2");
        }

        private static void ParseWiegand(string wiegand, out long facility, out long numero)
        {
            string digitos = wiegand.Trim().PadLeft(8, '0');
            facility = long.Parse(digitos.Substring(0, digitos.Length - 5));
            numero = long.Parse(digitos.Substring(digitos.Length - 5));
        }

        private static string FormatarWiegand(long facility, long numero)
        {
            return facility.ToString("000") + numero.ToString("00000");
        }
    }
}
