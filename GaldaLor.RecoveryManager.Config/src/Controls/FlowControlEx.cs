/*
 * Paints the background of a flow layout panel as a linear gradient from GradientColorStart to
 * GradientColorEnd at GradientAngle degrees. It redraws the whole client area whenever the panel
 * is resized.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace GaldaLor.RecoveryManager.Config.Controls
{
    public class FlowControlEx : FlowLayoutPanel
    {
        public FlowControlEx()
        {
            // With ResizeRedraw set, a resize repaints the entire panel, so the gradient is
            // recomputed for the new size.
            SetStyle(ControlStyles.ResizeRedraw, true);
        }

        public Color GradientColorStart { get; set; }
        public Color GradientColorEnd { get; set; }
        public float GradientAngle { get; set; }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            Rectangle r = ClientRectangle;

            // LinearGradientBrush throws on an empty rectangle, so a panel with zero width or
            // height paints no background.
            if (r.Width > 0 && ClientRectangle.Height > 0)
            {
                using (LinearGradientBrush brush = new LinearGradientBrush(ClientRectangle, GradientColorStart, GradientColorEnd, GradientAngle))
                {
                    e.Graphics.FillRectangle(brush, ClientRectangle);
                }
            }
          
        }
    }
}
