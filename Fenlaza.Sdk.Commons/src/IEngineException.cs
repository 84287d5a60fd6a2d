/*
 * Turns nonzero integer result codes into exceptions that keep the code in ErrorCode. Check<T>
 * returns on 0. Otherwise it builds a T from the code and copies that T's ErrorCode and Message
 * into a new IEngineException.
 */
using System;

namespace Fenlaza.Sdk.Commons
{
    public class IEngineException : Exception
    {
        public int ErrorCode { get; private set; }

        public IEngineException(IEngineExceptionInitializer initializer)
            : this(initializer.ErrorCode, initializer.Message)
        {
        }

        internal IEngineException(int errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public static void Check<T>(int errorCode)
            where T : IEngineExceptionInitializer
        {
            if (errorCode != 0)
            {
                // T needs a constructor taking one int; without one, Activator.CreateInstance
                // throws instead.
                var customException = (T)Activator.CreateInstance(typeof(T), new object[] { errorCode });
                throw new IEngineException(customException);
            }
        }
    }
}
