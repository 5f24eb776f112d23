using System;

namespace GaldaLor.RecoveryManager.DataONTAP.Exceptions
{
    /// <summary>
    /// Exception when authentication fails
    /// </summary>
    public class AuthException : Exception, IErrorCode
    {
        /// <summary>
        /// Error code
        /// </summary>
        public int ErrorCode
        {
            // Same for every instance, whatever the message or inner exception; distinct from 1002
            // and 1003 so callers reading IErrorCode can spot failed logins.
            get { return 1001; }
        }

        /// <summary>
        /// Construction function
        /// </summary>
        /// <param name="message">message description</param>
        /// <param name="innerException">inner exception</param>
        public AuthException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
