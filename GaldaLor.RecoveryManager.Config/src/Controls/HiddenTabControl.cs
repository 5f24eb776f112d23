/*
 * Hides the tab headers of a tab control at run time by forcing fixed-size button tabs one pixel
 * high, leaving only the page content visible. The shadowing ItemSize, Appearance and SizeMode
 * properties discard assignments so those forced values stay in place, and Ctrl+Tab is swallowed.
 */
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace GaldaLor.RecoveryManager.Config.Controls
{
    public class HiddenTabControl : System.Windows.Forms.TabControl
    {
        // We need to change the default property values to better hide the tabs.
        //
        public HiddenTabControl()
            : base()
        {
            // If we are not in design mode
            if (LicenseManager.UsageMode != LicenseUsageMode.Designtime)
            {
                base.Appearance = TabAppearance.Buttons;
                base.SizeMode = TabSizeMode.Fixed;
                // Zero width together with Fixed size mode and a height of 1 collapses the header
                // strip to a single pixel.
                base.ItemSize = new Size(0, 1);
            }
        }

        public new Size ItemSize
        {
            get { return base.ItemSize; }
            // Setting this value does nothing, so code or designer-serialized values cannot make
            // the tabs visible again. The getter still returns the base value.
            set { }
        }

        public new TabAppearance Appearance
        {
            get { return base.Appearance; }
            set { }
        }

        public new TabSizeMode SizeMode
        {
            get { return base.SizeMode; }
            set { }
        }

        protected override void OnKeyDown(KeyEventArgs ke)
        {
            // eat ctrl + tab
            if (ke.Control && ke.KeyCode == Keys.Tab)
            {
                return;
            }
            base.OnKeyDown(ke);
        }
    }
}
