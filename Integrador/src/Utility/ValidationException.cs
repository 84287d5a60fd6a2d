/*
 * Exception type carrying a validation message, optionally wrapping the exception that caused it.
 */
using System;

namespace Integrador.Utility
{
    public class ValidationException : Exception
    {
        public ValidationException(String message) : base(message)
        {
        }

        public ValidationException(String message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
