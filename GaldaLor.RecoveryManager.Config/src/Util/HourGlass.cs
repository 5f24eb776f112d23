/*
 * Turns the application-wide wait cursor on at construction and off at Dispose, sending
 * WM_SETCURSOR to the given control after each change so its cursor is refreshed at once.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace GaldaLor.RecoveryManager.Config.Util
{
	// Use this class in a using statement to show a wait cursor in the
	// specified control.

	public class HourGlass : IDisposable
	{
		[DllImport("user32.dll", EntryPoint="SendMessage")]
		private static extern IntPtr SendMessage(IntPtr hWnd, Int32 Msg, IntPtr wp, IntPtr lp);

		const Int32 WM_SETCURSOR = 0x20;
        readonly Control _control;

		public HourGlass(Control control)
		{
			_control = control;
			Enabled = true;
		}

		public void Dispose()
		{
			Enabled = false;
		}

		public bool Enabled
		{
			get { return Application.UseWaitCursor; }

			set
			{
				// The flag is global, so an inner HourGlass disposing also clears an outer one's
				// wait cursor.
				if(value == Application.UseWaitCursor)
					return;

				Application.UseWaitCursor = value;
				if (_control != null && _control.Handle != IntPtr.Zero)
					SendMessage(_control.Handle, WM_SETCURSOR, _control.Handle, (IntPtr)1);
			}
		}
	}
}
