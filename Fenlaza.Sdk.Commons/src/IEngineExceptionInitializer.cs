/*
 * Subclasses map an error code to Message, and Check<T> builds them through a constructor taking
 * one int.
 */
namespace Fenlaza.Sdk.Commons
{
    public abstract class IEngineExceptionInitializer
    {
        public int ErrorCode { get; protected set; }

        protected IEngineExceptionInitializer(int errorCode)
        {
            ErrorCode = errorCode;
        }

        public abstract string Message { get;}
    }
}
