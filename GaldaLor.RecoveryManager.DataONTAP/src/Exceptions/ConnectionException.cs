using System;

namespace GaldaLor.RecoveryManager.DataONTAP.Exceptions
{
    /// <summary>
    /// Exception when connection fails
    /// </summary>
    public class ConnectionException : Exception, IErrorCode
    {
        /// <summary>
        /// Error code
        /// </summary>
        public int ErrorCode
        {
            // Constant for every instance; kept distinct from 1001 and 1003, so changing it alters
            // what callers reading IErrorCode see for lost connections.
            get { return 1002; }
        }
        
        /// <summary>
        /// Construction function
        /// </summary>
        /// <param name="message">message describing the exception</param>
        /// <param name="innerException">inner exception</param>
        public ConnectionException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
