using GaldaLor.RecoveryManager.Data.Config;
using GaldaLor.RecoveryManager.Data.Service;

namespace GaldaLor.RecoveryManager.DataONTAP
{
    /// <summary>
    /// Specifies an object that has recovery capabilities.
    /// </summary>
    public interface IRecoverable
    {
        /// <summary>
        /// Recovers a file work item.
        /// </summary>
        /// <param name="config">The configuration.</param>
        /// <param name="item">The work item.</param>
        /// <returns></returns>
        RecoveryResult RecoverFile(ServiceConfiguration config, RecoveryQueueWorkItem item);
    }
}
