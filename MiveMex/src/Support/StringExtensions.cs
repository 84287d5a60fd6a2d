using System;
using System.Collections.Generic;

namespace MiveMex.Support
{
    public static class StringExtensions
    {
        /// <summary>
        /// Cuts the text into consecutive parts of partLength characters; the last part may be
        /// shorter. "A1B2C" in parts of 2 gives "A1", "B2", "C".
        /// </summary>
        public static IEnumerable<string> SplitInParts(this string texto, int partLength)
        {
            if (texto == null)
                throw new ArgumentNullException(nameof(texto));
            if (partLength <= 0)
                throw new ArgumentException("O tamanho da parte deve ser positivo.", nameof(partLength));
            for (int i = 0; i < texto.Length; i += partLength)
                yield return texto.Substring(i, Math.Min(partLength, texto.Length - i));
        }
    }
}
