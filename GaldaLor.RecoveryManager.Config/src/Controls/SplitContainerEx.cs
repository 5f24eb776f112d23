/*
 * A split container that can take keyboard focus only when ShowSplitterFocus is enabled, and
 * reports Focused accordingly.
 */
using System.Windows.Forms;
using System.ComponentModel;

namespace GaldaLor.RecoveryManager.Config.Controls
{
    public class SplitContainerEx : SplitContainer
    {
        #region Focus Members

        [Category("Appearance")]
        [Description("Shows the splitter focus once the splitter has been moved")]
        [Browsable(true)]
        [DefaultValue(false)]
        public virtual bool ShowSplitterFocus
        {
            get { return this._showSplitterFocus; }
            set 
            { 
                this._showSplitterFocus = value;
                // Switching the Selectable style controls whether the container can receive focus
                // at all.
                this.SetStyle(ControlStyles.Selectable, this._showSplitterFocus);
            }
        }
        protected bool _showSplitterFocus = false;

        public override bool Focused
        {
            // Reports false whenever the option is off, even if the base control actually holds
            // focus.
            get { return this.ShowSplitterFocus && base.Focused; }
        }

        #endregion
    }
}
