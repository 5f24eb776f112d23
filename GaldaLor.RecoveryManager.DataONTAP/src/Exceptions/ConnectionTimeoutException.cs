using System;

namespace GaldaLor.RecoveryManager.DataONTAP.Exceptions
{
    /// <summary>
    /// Exception when connection is timeout
    /// </summary>
    public class ConnectionTimeoutException : Exception, IErrorCode
    {
        /// <summary>
        /// Error code
        /// </summary>
        public int ErrorCode
        {
            // This type does not derive from ConnectionException, so catching ConnectionException
            // misses timeouts; callers reading IErrorCode see 1003, not 1002.
            get { return 1003; }
        }

        /// <summary>
        /// Construction function
        /// </summary>
        /// <param name="message">message describing ths exception</param>
        /// <param name="innerException">inner exception</param>
        public ConnectionTimeoutException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
