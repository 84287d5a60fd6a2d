/*
 * Scans both strings with separate indices, because a run of digits may be longer in one string
 * than in the other.
 */
using System;
using System.Collections.Generic;

namespace MiveMex.Support
{
    /// <summary>
    /// Orders text the way people read numbers in it: "Bloco 2" before "Bloco 10". Runs of
    /// digits compare by value, the rest without regard to case; null comes first.
    /// </summary>
    public class NaturalComparer : IComparer<string>
    {
        public int Compare(string x, string y)
        {
            // Null sorts before any string, and two nulls are equal.
            if (x == null || y == null)
                return x == null ? (y == null ? 0 : -1) : 1;

            int i = 0, j = 0;
            while (i < x.Length && j < y.Length)
            {
                if (char.IsDigit(x[i]) && char.IsDigit(y[j]))
                {
                    int inicioX = i, inicioY = j;
                    while (i < x.Length && char.IsDigit(x[i])) i++;
                    while (j < y.Length && char.IsDigit(y[j])) j++;
                    // Leading zeros are dropped and the runs compared as text, so no number can
                    // overflow: the longer run is larger, and runs of equal length compare digit
                    // by digit. For "Bloco 2" against "Bloco 10", "2" has one digit and "10" has
                    // two, so the result is -1. "007" and "7" are equal, and the scan goes on.
                    string numeroX = x.Substring(inicioX, i - inicioX).TrimStart('0');
                    string numeroY = y.Substring(inicioY, j - inicioY).TrimStart('0');
                    if (numeroX.Length != numeroY.Length)
                        return numeroX.Length.CompareTo(numeroY.Length);
                    int comparacao = string.CompareOrdinal(numeroX, numeroY);
                    if (comparacao != 0)
                        return comparacao;
                }
                else
                {
                    int comparacao = string.Compare(x[i].ToString(), y[j].ToString(), StringComparison.CurrentCultureIgnoreCase);
                    if (comparacao != 0)
                        return comparacao;
                    i++;
                    j++;
                }
            }
            // When one string runs out, the one with more left sorts later, so "A1" comes before
            // "A1b".
            return (x.Length - i).CompareTo(y.Length - j);
        }
    }
}
