using GaldaLor.RecoveryManager.Log;

namespace GaldaLor.RecoveryManager.Service
{
    /// <summary>
    /// Anything that processes queued recovery items implements this contract.
    /// </summary>
    public interface IRecoveryManager
    {
        void ProcessWorkItems();
    }
}
