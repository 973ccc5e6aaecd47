using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;

namespace PDFLibrary
{
    #region color spec
    //
    // A colour as the three RGB components that PDF operators take, from 0 to 1.
    //
    public class ColorSpec
    {
        internal string rgb;

        public ColorSpec(Color color)
        {
            rgb = Utility.ToPdfNumber(color.R / 255.0) + " " + Utility.ToPdfNumber(color.G / 255.0) + " " + Utility.ToPdfNumber(color.B / 255.0);
        }
    }
    #endregion

    #region table params
    //
    // A table's columns, row height and column widths. xPos and yPos are its top-left corner in
    // PDF space, where y grows upward.
    //
    public class TableParams
    {
        public uint xPos;
        public uint yPos;
        internal uint numColumns;
        internal uint rowHeight;
        internal uint[] columnWidths;

        public TableParams(uint columns) : this(columns, 0)
        {
        }

        public TableParams(uint columns, uint rowHeight, params uint[] columnWidths)
        {
            numColumns = columns;
            this.rowHeight = rowHeight;
            this.columnWidths = columnWidths;
        }
    }
    #endregion

    #region text and tables
    //
    // Builds the content of text lines and of one table at a time. The table's cells and borders
    // come from EndTable and all the text from EndText, so a page shows the cells first and the
    // text on top of them.
    //
    public class TextAndTables
    {
        // The widths of the WinAnsiEncoding characters from 32 to 255 in the standard fonts, in
        // thousandths of the font size; every Courier character is 600 wide.
        private static readonly ushort[] timesRomanWidths = {
            250, 333, 408, 500, 500, 833, 778, 180, 333, 333, 500, 564, 250, 333, 250, 278,
            500, 500, 500, 500, 500, 500, 500, 500, 500, 500, 278, 278, 564, 564, 564, 444,
            921, 722, 667, 667, 722, 611, 556, 722, 722, 333, 389, 722, 611, 889, 722, 722,
            556, 722, 667, 556, 611, 722, 722, 944, 722, 722, 611, 333, 278, 333, 469, 500,
            333, 444, 500, 444, 500, 444, 333, 500, 500, 278, 278, 500, 278, 778, 500, 500,
            500, 500, 333, 389, 278, 500, 500, 722, 500, 500, 444, 480, 200, 480, 541, 0,
            500, 0, 333, 500, 444, 1000, 500, 500, 333, 1000, 556, 333, 889, 0, 611, 0,
            0, 333, 333, 444, 444, 350, 500, 1000, 333, 980, 389, 333, 722, 0, 444, 722,
            250, 333, 500, 500, 500, 500, 200, 500, 333, 760, 276, 500, 564, 333, 760, 333,
            400, 564, 300, 300, 333, 500, 453, 250, 333, 300, 310, 500, 750, 750, 750, 444,
            722, 722, 722, 722, 722, 722, 889, 667, 611, 611, 611, 611, 333, 333, 333, 333,
            722, 722, 722, 722, 722, 722, 722, 564, 722, 722, 722, 722, 722, 722, 556, 500,
            444, 444, 444, 444, 444, 444, 667, 444, 444, 444, 444, 444, 278, 278, 278, 278,
            500, 500, 500, 500, 500, 500, 500, 564, 500, 500, 500, 500, 500, 500, 500, 500
        };
        private static readonly ushort[] timesItalicWidths = {
            250, 333, 420, 500, 500, 833, 778, 214, 333, 333, 500, 675, 250, 333, 250, 278,
            500, 500, 500, 500, 500, 500, 500, 500, 500, 500, 333, 333, 675, 675, 675, 500,
            920, 611, 611, 667, 722, 611, 611, 722, 722, 333, 444, 667, 556, 833, 667, 722,
            611, 722, 611, 500, 556, 722, 611, 833, 611, 556, 556, 389, 278, 389, 422, 500,
            333, 500, 500, 444, 500, 444, 278, 500, 500, 278, 278, 444, 278, 722, 500, 500,
            500, 500, 389, 389, 278, 500, 444, 667, 444, 444, 389, 400, 275, 400, 541, 0,
            500, 0, 333, 500, 556, 889, 500, 500, 333, 1000, 500, 333, 944, 0, 556, 0,
            0, 333, 333, 556, 556, 350, 500, 889, 333, 980, 389, 333, 667, 0, 389, 556,
            250, 389, 500, 500, 500, 500, 275, 500, 333, 760, 276, 500, 675, 333, 760, 333,
            400, 675, 300, 300, 333, 500, 523, 250, 333, 300, 310, 500, 750, 750, 750, 500,
            611, 611, 611, 611, 611, 611, 889, 667, 611, 611, 611, 611, 333, 333, 333, 333,
            722, 667, 722, 722, 722, 722, 722, 675, 722, 722, 722, 722, 722, 556, 611, 500,
            500, 500, 500, 500, 500, 500, 667, 444, 444, 444, 444, 444, 278, 278, 278, 278,
            500, 500, 500, 500, 500, 500, 500, 675, 500, 500, 500, 500, 500, 444, 500, 444
        };
        private static readonly ushort[] timesBoldWidths = {
            250, 333, 555, 500, 500, 1000, 833, 278, 333, 333, 500, 570, 250, 333, 250, 278,
            500, 500, 500, 500, 500, 500, 500, 500, 500, 500, 333, 333, 570, 570, 570, 500,
            930, 722, 667, 722, 722, 667, 611, 778, 778, 389, 500, 778, 667, 944, 722, 778,
            611, 778, 722, 556, 667, 722, 722, 1000, 722, 722, 667, 333, 278, 333, 581, 500,
            333, 500, 556, 444, 556, 444, 333, 500, 556, 278, 333, 556, 278, 833, 556, 500,
            556, 556, 444, 389, 333, 556, 500, 722, 500, 500, 444, 394, 220, 394, 520, 0,
            500, 0, 333, 500, 500, 1000, 500, 500, 333, 1000, 556, 333, 1000, 0, 667, 0,
            0, 333, 333, 500, 500, 350, 500, 1000, 333, 1000, 389, 333, 722, 0, 444, 722,
            250, 333, 500, 500, 500, 500, 220, 500, 333, 747, 300, 500, 570, 333, 747, 333,
            400, 570, 300, 300, 333, 556, 540, 250, 333, 300, 330, 500, 750, 750, 750, 500,
            722, 722, 722, 722, 722, 722, 1000, 722, 667, 667, 667, 667, 389, 389, 389, 389,
            722, 722, 778, 778, 778, 778, 778, 570, 778, 722, 722, 722, 722, 722, 611, 556,
            500, 500, 500, 500, 500, 500, 722, 444, 444, 444, 444, 444, 278, 278, 278, 278,
            500, 556, 500, 500, 500, 500, 500, 570, 500, 556, 556, 556, 556, 500, 556, 500
        };

        private PageSize pageSize;
        private StringBuilder textStream = new StringBuilder();

        private TableParams tableParams;
        private ColorSpec cellColor;
        private Align cellAlign;
        private uint padding;
        // The top of the next row in PDF space, and the outlines of the cells laid out so far.
        private double rowTop;
        private StringBuilder cellRects = new StringBuilder();

        public TextAndTables(PageSize pageSize)
        {
            this.pageSize = pageSize;
        }

        /// <summary>
        /// y is the text's baseline, measured from the top of the page; x is the left end, the
        /// centre or the right end of the text by align.
        /// </summary>
        public void AddText(uint x, uint y, string text, uint fontSize, string font, Align align)
        {
            ShowText(x, (double)pageSize.height - y, text, fontSize, font, align);
        }

        /// <summary>
        /// Starts a table at tableParams.xPos and yPos. align is for the columns a row gives no
        /// alignment, and padding keeps the text off the cell's sides.
        /// </summary>
        public void SetParams(TableParams tableParams, ColorSpec cellColor, Align align, uint padding)
        {
            this.tableParams = tableParams;
            this.cellColor = cellColor;
            cellAlign = align;
            this.padding = padding;
            rowTop = tableParams.yPos;
            cellRects.Clear();
        }

        /// <summary>
        /// Lays out one row under the last: a cell for every column of the table, each holding
        /// the row's text for that column, if it gives one. With the row's wrap flag set, a text wraps within its
        /// column and the row grows by one row height a line. The number of lines the row used,
        /// counting the first, is added to lines. Returns false when the table has no columns.
        /// </summary>
        public bool AddRow(TextTableRow row, ref uint lines)
        {
            if (tableParams == null || tableParams.columnWidths == null)
                return false;
            int columns = (int)Math.Min(tableParams.numColumns, (uint)tableParams.columnWidths.Length);
            if (columns == 0)
                return false;

            string[][] cellLines = new string[columns][];
            int rowLines = 1;
            for (int col = 0; col < columns; col++)
            {
                string text = (row.rowText != null && col < row.rowText.Length) ? row.rowText[col] : "";
                uint width = tableParams.columnWidths[col];
                cellLines[col] = row.textWrap ? GetLines(text, row.fontSize, row.fontName, (width > 2 * padding) ? width - 2 * padding : 0)
                                              : new string[] { text };
                rowLines = Math.Max(rowLines, cellLines[col].Length);
            }

            uint rowHeight = tableParams.rowHeight;
            double height = (double)rowHeight * rowLines;
            double cellLeft = tableParams.xPos;
            for (int col = 0; col < columns; col++)
            {
                uint width = tableParams.columnWidths[col];
                cellRects.AppendFormat("{0} {1} {2} {3} re\r\n", Utility.ToPdfNumber(cellLeft), Utility.ToPdfNumber(rowTop - height), width, Utility.ToPdfNumber(height));

                Align align = (row.alignment != null && col < row.alignment.Length) ? row.alignment[col] : cellAlign;
                double anchor = (align == Align.CenterAlign) ? cellLeft + width / 2.0
                              : (align == Align.RightAlign) ? cellLeft + width - padding
                              : cellLeft + padding;
                for (int line = 0; line < cellLines[col].Length; line++)
                {
                    // Each line sits in the middle of its own row height.
                    double baseline = rowTop - line * rowHeight - rowHeight / 2.0 - row.fontSize * 0.35;
                    ShowText(anchor, baseline, cellLines[col][line], row.fontSize, row.fontName, align);
                }
                cellLeft += width;
            }

            rowTop -= height;
            lines += (uint)rowLines;
            return true;
        }

        /// <summary>
        /// The table's cells filled with the cell colour and, with drawLines, their borders in
        /// lineColor. The next table starts with SetParams.
        /// </summary>
        public string EndTable(ColorSpec lineColor, bool drawLines)
        {
            string table = "";
            if (cellRects.Length > 0)
            {
                table = "q\r\n" + cellColor.rgb + " rg\r\n" + cellRects + "f\r\n";
                if (drawLines)
                {
                    table += lineColor.rgb + " RG\r\n0.5 w\r\n" + cellRects + "S\r\n";
                }
                table += "Q\r\n";
            }
            tableParams = null;
            cellRects.Clear();
            return table;
        }

        /// <summary>
        /// All the text added since the last call.
        /// </summary>
        public string EndText()
        {
            string text = textStream.ToString();
            textStream.Clear();
            return text;
        }

        /// <summary>
        /// Wraps the text at spaces into lines no wider than width points; a word wider than that
        /// is broken between characters. An empty text gives one empty line.
        /// </summary>
        public string[] GetLines(string text, uint fontSize, string font, uint width)
        {
            List<string> lines = new List<string>();
            string line = "";
            foreach (string word in (text ?? "").Split(' '))
            {
                string candidate = (line.Length == 0) ? word : line + " " + word;
                if (TextWidth(candidate, fontSize, font) <= width)
                {
                    line = candidate;
                    continue;
                }
                if (line.Length > 0)
                {
                    lines.Add(line);
                }

                line = word;
                while (line.Length > 1 && TextWidth(line, fontSize, font) > width)
                {
                    int fit = line.Length - 1;
                    while (fit > 1 && TextWidth(line.Substring(0, fit), fontSize, font) > width)
                    {
                        fit--;
                    }
                    lines.Add(line.Substring(0, fit));
                    line = line.Substring(fit);
                }
            }
            lines.Add(line);

            return lines.ToArray();
        }

        /// <summary>
        /// The text's width in points from the standard widths of the font that the resource name
        /// stands for: T1 Times-Roman, T2 Times-Italic, T3 Times-Bold and T4 Courier.
        /// </summary>
        private static double TextWidth(string text, uint fontSize, string font)
        {
            ushort[] widths = (font == "T2") ? timesItalicWidths : (font == "T3") ? timesBoldWidths : timesRomanWidths;
            double width = 0;
            foreach (byte b in Utility.ToWinAnsi(text))
            {
                if (b >= 32)
                {
                    width += (font == "T4") ? 600 : widths[b - 32];
                }
            }
            return width * fontSize / 1000.0;
        }

        private void ShowText(double anchor, double baseline, string text, uint fontSize, string font, Align align)
        {
            double width = TextWidth(text, fontSize, font);
            double left = (align == Align.CenterAlign) ? anchor - width / 2 : (align == Align.RightAlign) ? anchor - width : anchor;
            textStream.AppendFormat("BT\r\n0 g\r\n/{0} {1} Tf\r\n{2} {3} Td\r\n({4}) Tj\r\nET\r\n",
                                    font, fontSize, Utility.ToPdfNumber(left), Utility.ToPdfNumber(baseline), Utility.ToPdfString(text));
        }
    }
    #endregion
}
