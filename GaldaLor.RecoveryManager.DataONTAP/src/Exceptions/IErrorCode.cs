namespace GaldaLor.RecoveryManager.DataONTAP.Exceptions
{
    /// <summary>
    /// Specifies an object with an error code value.
    /// </summary>
    interface IErrorCode
    {
        /// <summary>
        /// The integer error code value.
        /// </summary>
        int ErrorCode { get; }
    }
}
