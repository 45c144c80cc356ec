/*
 * A combo box that draws its own items so that it can show a tooltip beside the highlighted entry
 * when that entry is a ComboBoxWithTooltipItem. The tooltip is hidden again when the list closes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ActiveNet
{
    public class ComboBoxWithTooltip : ComboBox
    {
        private readonly ToolTip _toolTip = new ToolTip();

        public ComboBoxWithTooltip()
        {
            // OwnerDrawFixed makes the box call OnDrawItem for each item.
            DrawMode = DrawMode.OwnerDrawFixed;
        }
        internal class ComboBoxWithTooltipItem
        {
            public ComboBoxWithTooltipItem()
            {
                Tooltip = "";
            }
            public object Item { get; set; }
            public object Tooltip { get; set; }

            public override string ToString()
            {
                return Item.ToString();
            }
        }

        protected override void OnDrawItem(DrawItemEventArgs e)
        {
            // Index is -1 when there is no item to draw, such as an empty selection.
            if (e.Index < 0) return;
            // Only a ComboBoxWithTooltipItem has a tooltip; other items are shown as the box
            // formats them.
            var tooltipItem = Items[e.Index] as ComboBoxWithTooltipItem;
            string itemText = GetItemText(Items[e.Index]);

            e.DrawBackground();

            using (var br = new SolidBrush(e.ForeColor))
                e.Graphics.DrawString(itemText, e.Font, br, e.Bounds);

            // Shown at the item's bottom-right corner each time the selected item is redrawn.
            if (tooltipItem != null && (e.State & DrawItemState.Selected) == DrawItemState.Selected)
                _toolTip.Show(tooltipItem.Tooltip.ToString(), this, e.Bounds.Right, e.Bounds.Bottom);

            e.DrawFocusRectangle();
        }

        protected override void OnDropDownClosed(EventArgs e)
        {
            // Without this, the tooltip of the last highlighted item stays up after the list
            // closes.
            _toolTip.Hide(this);
            base.OnDropDownClosed(e);
        }
    }
}
