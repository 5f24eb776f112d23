/*
 * Extends the list view so rows paint their own background when owner drawing is on: the item
 * under the mouse, selected rows and odd rows each get a configurable colour. Mouse events track
 * the hovered item and repaint the control, and the sub-item painter reads that state to pick each
 * cell's colour. Two helpers read the first selected index and the first selected item's Tag.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace GaldaLor.RecoveryManager.Config.Controls
{
    public class ListViewEx : ListView
    {
        public ListViewEx()
            : base()
        {
            // Double buffering removes the flicker from owner drawing on every hover change.
            this.DoubleBuffered = true;
        }

        public virtual Color SelectedBackColor { get; set; }

        public virtual Color AlternatingRowBackColor { get; set; }

        public virtual bool UseAlternatingRowBackColor { get; set; }

        public virtual Color HotItemBackColor { get; set; }

        public virtual bool UseHotItemBackColor { get; set; }

        /// <summary>
        /// Item under the pointer, or null when there is none; it is matched by reference when
        /// painting.
        /// </summary>
        protected virtual ListViewItem HotItem { get; set; }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            // Over empty space the hit item is null, so moving off the rows also clears the
            // highlight.
            ListViewHitTestInfo hit = this.HitTest(e.Location);
            // Repaints when the hovered item changes, so the highlight follows the mouse.
            if (!object.ReferenceEquals(this.HotItem, hit.Item))
            {
                this.HotItem = hit.Item;
                this.Invalidate();
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            // Clears the hover state so that no row stays highlighted after the pointer leaves the
            // control.
            this.HotItem = null;
            this.Invalidate();
        }

        protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
        {
            // Column headers keep the system rendering; only the cells are painted here.
            e.DrawDefault = true;
        }

        protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
        {
            // Hover wins over selection, which wins over alternating rows; a hovered selected row
            // shows the hover colour.
            if (this.UseHotItemBackColor && this.HotItem != null && object.ReferenceEquals(this.HotItem, e.Item))
            {
                // The chosen colour is written into the sub-item itself, because DrawBackground
                // and the DrawText call below both read it back from there.
                e.SubItem.BackColor = this.HotItemBackColor;
            }
            else if (e.Item.Selected)
            {
                e.SubItem.BackColor = this.SelectedBackColor;
            }
            else if (this.UseAlternatingRowBackColor && e.ItemIndex % 2 == 1)
            {
                e.SubItem.BackColor = this.AlternatingRowBackColor;
            }
            else
            {
                e.SubItem.BackColor = this.BackColor;
            }
            e.DrawBackground();
            Rectangle newBounds = e.Bounds;
            // Insets the text one pixel on each side, so a 100 pixel cell draws into 98 pixels.
            newBounds.X += 1;
            newBounds.Width -= 2;
            // Text uses the control's font and fore colour rather than the sub-item's, and long
            // text ends in an ellipsis on one line.
            TextRenderer.DrawText(e.Graphics, e.SubItem.Text, this.Font, newBounds, this.ForeColor, e.SubItem.BackColor, TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.LeftAndRightPadding);
        }

        public virtual int SelectedIndex 
        {
            get 
            {
                if (this.SelectedIndices.Count > 0)
                {
                    // Returns the first entry in the selected indices, which may be one of several
                    // when multiple items are selected.
                    return this.SelectedIndices[0];
                }
                else
                {
                    return -1;
                }
            }
            set 
            {
                // Out of range values are ignored, and other selected items stay selected.
                if (value >= 0 && value < this.Items.Count)
                {
                    this.Items[value].Selected = true;
                }
            }
        }

        public virtual object SelectedObject
        {
            get
            {
                if (this.SelectedItems.Count > 0)
                {
                    // Returns null both when nothing is selected and when the first selected item
                    // has no Tag.
                    return this.SelectedItems[0].Tag;
                }
                else
                {
                    return null;
                }
            }
        }
    }
}
