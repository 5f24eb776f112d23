using System;

namespace GaldaLor.RecoveryManager.DataONTAP.Exceptions
{
    /// <summary>
    /// Invalid api was called
    /// </summary>
    public class ApiFailedException : Exception
    {
        /// <summary>
        /// Construction function
        /// </summary>
        /// <param name="message">message describing ths exception</param>
        /// <param name="innerException">inner exception</param>
        public ApiFailedException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }

    /// <summary>
    /// Exception when executing an Ontapi
    /// </summary>
    public class ErrnoException : ApiFailedException
    {
        /// <summary>
        /// Construction function
        /// </summary>
        /// <param name="message">message describing ths exception</param>
        /// <param name="innerException">inner exception</param>
        public ErrnoException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }

    /// <summary>
    /// Unknown exception when executing an ONTAPI
    /// </summary>
    public class UnknownErrnoException : ErrnoException
    {
        /// <summary>
        /// Construction function
        /// </summary>
        /// <param name="message">message describing ths exception</param>
        /// <param name="innerException">inner exception</param>
        public UnknownErrnoException(string message, Exception innerException)
            : base(message, innerException)
        { }
    }
}
