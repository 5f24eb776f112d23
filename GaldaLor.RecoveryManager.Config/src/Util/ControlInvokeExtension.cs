/*
 * Runs an action on the thread that owns a control, using a blocking Invoke only when called from
 * another thread.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace GaldaLor.RecoveryManager.Config.Util
{
	public static class ControlInvokeExtension
	{
		public static void InvokeIfRequired(this ISynchronizeInvoke control, MethodInvoker action)
		{
			if (control.InvokeRequired)
			{
				control.Invoke(action, null);
			}
			else
			{
				action();
			}
		}
	}
}
