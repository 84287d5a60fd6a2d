/*
 * Error for misuse detected in managed code, such as touching a disposed BufferWrapper. Its code
 * is always 9999.
 */
namespace Fenlaza.Sdk.Commons
{
    public class IEngineConnectorException : IEngineException
    {
        private const int CONNECTOR_ERROR_CODE = 9999;

        public IEngineConnectorException(string message)
            : base(CONNECTOR_ERROR_CODE, message)
        {
        }
    }
}
