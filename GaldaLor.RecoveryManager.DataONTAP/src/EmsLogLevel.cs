using GaldaLor.RecoveryManager.Log;
using System.Xml.Serialization;
using System.Diagnostics;
using DataONTAP;
using GaldaLor.RecoveryManager.Data.Config;
using GaldaLor.RecoveryManager.Util;
using GaldaLor.RecoveryManager.DataONTAP.Exceptions;

namespace GaldaLor.RecoveryManager.DataONTAP
{
    /// <summary>
    /// ems log level
    /// </summary>
    public enum EmsLogLevel : int
    {
        /// <summary>
        /// fatal
        /// </summary>
        FATAL = 2,
        /// <summary>
        /// error
        /// </summary>
        ERROR = 3,
        /// <summary>
        /// warning
        /// </summary>
        WARNING = 4,
        /// <summary>
        /// notice
        /// </summary>
        NOTICE = 5,
        /// <summary>
        /// Information level
        /// </summary>
        INFO = 6,
        /// <summary>
        /// Debug level
        /// </summary>
        DEBUG = 7
    }
}
