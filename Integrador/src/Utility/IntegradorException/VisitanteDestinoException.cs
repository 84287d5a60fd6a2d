/*
 * Internal exception type with only a parameterless constructor, so it carries the default
 * message.
 */
using System;

namespace Integrador.Utility.IntegradorException
{
    internal class VisitanteDestinoException : Exception
    {
        public VisitanteDestinoException()
        {
        }
    }
}
