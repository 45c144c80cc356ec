using System;
using System.Drawing;
using System.Windows.Forms;

namespace ActiveNet
{
    /// <summary>
    /// A grid column of DataGridViewProgressCell, for the cartridge range columns.
    /// </summary>
    internal class DataGridViewProgressColumn : DataGridViewColumn
    {
        public DataGridViewProgressColumn()
            : base(new DataGridViewProgressCell())
        {
        }
    }

    /// <summary>
    /// Shows a number from 0 to 100 as a bar, with the number on it while ShowText is set. A text
    /// value, such as a fault code, is shown as text; a negative number, such as -1 for no value,
    /// shows nothing.
    /// </summary>
    internal class DataGridViewProgressCell : DataGridViewTextBoxCell
    {
        public DataGridViewProgressCell()
        {
            ShowText = true;
        }

        internal bool ShowText { get; set; }

        public override object Clone()
        {
            var cell = (DataGridViewProgressCell)base.Clone();
            cell.ShowText = ShowText;
            return cell;
        }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates cellState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle,
            DataGridViewPaintParts paintParts)
        {
            // Background, border and selection only; the value is drawn below.
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, value, "", errorText, cellStyle,
                advancedBorderStyle, paintParts);

            string text = value as string;
            if (text == null && value != null)
            {
                int percent = Convert.ToInt32(value);
                if (percent < 0)
                {
                    return;
                }
                var bar = new Rectangle(cellBounds.X + 2, cellBounds.Y + 3,
                    (cellBounds.Width - 5) * Math.Min(percent, 100) / 100, cellBounds.Height - 7);
                graphics.FillRectangle(Brushes.LightGreen, bar);
                text = ShowText ? percent.ToString() : "";
            }
            TextRenderer.DrawText(graphics, text, cellStyle.Font, cellBounds, cellStyle.ForeColor,
                TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        }
    }
}
