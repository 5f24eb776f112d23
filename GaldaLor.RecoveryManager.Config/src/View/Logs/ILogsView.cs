/*
 * Lets a presenter replace the shown log text and ask for a zip path.
 */
namespace GaldaLor.RecoveryManager.Config.View.Logs
{
    public interface ILogsView
    {
        void UpdateLogText(string text);
        string AskUserForZipSavePath();
    }
}
