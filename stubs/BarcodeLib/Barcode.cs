// This replaces the BarcodeLib package, which no registry here serves. It holds only the members
// that FormPartBarcode calls, and takes the Code 39 bar pattern from ZXing.Net.
using System;
using System.Drawing;
using ZXing.OneD;

namespace BarcodeLib
{
    public enum TYPE
    {
        CODE39
    }

    public enum AlignmentPositions
    {
        CENTER,
        LEFT
    }

    /// <summary>
    /// Draws a barcode image: the bars on white, spread across the width, and the encoded text
    /// under them when IncludeLabel is set.
    /// </summary>
    public class Barcode
    {
        public bool IncludeLabel { get; set; }
        public AlignmentPositions Alignment { get; set; } = AlignmentPositions.CENTER;
        public Font LabelFont { get; set; } = new Font("Microsoft Sans Serif", 10, FontStyle.Bold);
        public Color ForeColor { get; set; } = Color.Black;

        public Barcode() { }

        /// <summary>
        /// Each module of the pattern is as many whole pixels wide as the width allows. Text that
        /// Code 39 can't carry, or a pattern wider than the image, throws ArgumentException.
        /// </summary>
        public Image Encode(TYPE type, string data, int width, int height)
        {
            bool[] modules = new Code39Writer().encode(data);
            int moduleWidth = width / modules.Length;
            if (moduleWidth < 1)
            {
                throw new ArgumentException("\"" + data + "\" does not fit in " + width + " pixels.");
            }

            // At the left, the bars keep a blank of up to ten modules before them, as Code 39
            // readers need.
            int blank = width - moduleWidth * modules.Length;
            int left = (Alignment == AlignmentPositions.LEFT) ? Math.Min(10 * moduleWidth, blank) : blank / 2;
            int barHeight = IncludeLabel ? height - LabelFont.Height : height;

            Bitmap image = new Bitmap(width, height);
            using (Graphics g = Graphics.FromImage(image))
            using (Brush brush = new SolidBrush(ForeColor))
            {
                g.Clear(Color.White);
                for (int i = 0; i < modules.Length; i++)
                {
                    if (modules[i])
                    {
                        g.FillRectangle(brush, left + i * moduleWidth, 0, moduleWidth, barHeight);
                    }
                }

                if (IncludeLabel)
                {
                    StringFormat format = new StringFormat();
                    format.Alignment = StringAlignment.Center;
                    g.DrawString(data, LabelFont, brush, new RectangleF(0, barHeight, width, LabelFont.Height), format);
                }
            }
            return image;
        }
    }
}
