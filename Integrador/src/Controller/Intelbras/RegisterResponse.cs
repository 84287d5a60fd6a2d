/*
 * Reports an operation's outcome as a success flag plus an optional error code and message.
 */
using Newtonsoft.Json;

namespace Integrador.Controller.Intelbras
{
    public class RegisterResponse
    {
        public bool Sucesso { get; set; }
        public int? ErrorCode { get; set; }
        public string ErrorMessage { get; set; }
        public RegisterResponse() { }
        public RegisterResponse(bool sucesso)
        {
            Sucesso = sucesso;
        }

        /// <summary>
        /// Chains to the one-argument constructor so Sucesso is set there; ErrorCode is nullable
        /// and may be passed as null.
        /// </summary>
        public RegisterResponse(bool sucesso, int? errorCode, string errorMessage) : this(sucesso)
        {
            ErrorCode = errorCode;
            ErrorMessage = errorMessage;
        }

    }
}
