/*
 * A page that is told when it is no longer shown.
 */
namespace GaldaLor.RecoveryManager.Config.View
{
    public interface IHideView
    {
        void HideView();
    }
}
