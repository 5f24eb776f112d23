/*
 * Contract for a view that shows a whole ServiceConfiguration as a summary.
 */
using GaldaLor.RecoveryManager.Data.Config;

namespace GaldaLor.RecoveryManager.Config.View.Summary
{
    public interface ISummaryView
    {
        void LoadSummary(ServiceConfiguration config);
    }
}
