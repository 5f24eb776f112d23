/*
 * A page that is told when it is brought into view.
 */
namespace GaldaLor.RecoveryManager.Config.View
{
    public interface IShowView
    {
        void ShowView();
    }
}
