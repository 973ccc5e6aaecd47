using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace PDFLibrary
{
    #region pdf object
    //
    // The base of every numbered object in a document.
    //
    public class PdfObject
    {
        private static uint lastObjectNum = 0;

        /// <summary>
        /// Given in creation order, from 1 for each document that PDFGenerator starts.
        /// </summary>
        public uint objectNum;

        public PdfObject()
        {
            objectNum = ++lastObjectNum;
        }

        /// <summary>
        /// A new document numbers its objects from 1 again.
        /// </summary>
        internal static void StartDocument()
        {
            lastObjectNum = 0;
        }

        /// <summary>
        /// Notes filePos as this object's offset for the cross-reference table and returns the
        /// text's bytes.
        /// </summary>
        protected byte[] GetUTF8Bytes(string text, long filePos, out Int32 size)
        {
            XrefEntries.offsetArray.Add(new KeyValuePair<uint, long>(objectNum, filePos));
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            size = bytes.Length;
            return bytes;
        }
    }
    #endregion

    #region page tree dictionary
    //
    // The root of all the pages, in the order they were added.
    //
    public class PageTreeDict : PdfObject
    {
        private List<uint> kids = new List<uint>();

        public void AddPage(uint pageObjectNum)
        {
            kids.Add(pageObjectNum);
        }

        public byte[] GetPageTree(long filePos, out Int32 size)
        {
            StringBuilder pageTree = new StringBuilder();
            pageTree.AppendFormat("{0} 0 obj\r\n<</Type /Pages/Count {1}/Kids [", objectNum, kids.Count);
            foreach (uint kid in kids)
            {
                pageTree.AppendFormat(" {0} 0 R", kid);
            }
            pageTree.Append("]>>\r\nendobj\r\n");

            return GetUTF8Bytes(pageTree.ToString(), filePos, out size);
        }
    }
    #endregion

    #region font dictionary
    //
    // One of the standard Type 1 fonts, which every reader has, under the resource name the
    // content streams use.
    //
    public class FontDict : PdfObject
    {
        internal string resourceName;
        private string baseFont;

        public void CreateFontDict(string resourceName, string baseFont)
        {
            this.resourceName = resourceName;
            this.baseFont = baseFont;
        }

        public byte[] GetFontDict(long filePos, out Int32 size)
        {
            string fontDict = String.Format("{0} 0 obj\r\n" +
                                            "<</Type /Font/Subtype /Type1/Name /{1}/BaseFont /{2}/Encoding /WinAnsiEncoding>>\r\n" +
                                            "endobj\r\n",
                                            objectNum, resourceName, baseFont);

            return GetUTF8Bytes(fontDict, filePos, out size);
        }
    }
    #endregion

    #region info dictionary
    //
    // The document's information: title, author and company.
    //
    public class InfoDict : PdfObject
    {
        private string title;
        private string author;
        private string company;

        public void SetInfo(string title, string author, string company)
        {
            this.title = title;
            this.author = author;
            this.company = company;
        }

        public byte[] GetInfoDict(long filePos, out Int32 size)
        {
            string info = String.Format("{0} 0 obj\r\n<</Title ({1})/Author ({2})/Company ({3})>>\r\nendobj\r\n",
                                        objectNum, Utility.ToPdfString(title), Utility.ToPdfString(author), Utility.ToPdfString(company));

            return GetUTF8Bytes(info, filePos, out size);
        }
    }
    #endregion

    #region utility
    //
    // The file's header, cross-reference table and trailer, and the formatting that the objects
    // share.
    //
    public class Utility
    {
        private static readonly Encoding winAnsi = Encoding.GetEncoding(1252);

        private long xrefPos;
        private uint xrefSize;

        /// <summary>
        /// The header starts the file, so the offsets of its objects are collected anew. The
        /// second line's bytes above 127 mark the file as binary.
        /// </summary>
        public byte[] GetHeader(string version, out Int32 size)
        {
            new XrefEntries();
            byte[] header = winAnsi.GetBytes("%PDF-" + version + "\r\n%\u00e2\u00e3\u00cf\u00d3\r\n");
            size = header.Length;
            return header;
        }

        /// <summary>
        /// One entry for every object number from 0 to the highest written, each 20 bytes long.
        /// </summary>
        public byte[] CreateXrefTable(long filePos, out Int32 size)
        {
            xrefPos = filePos;

            Dictionary<uint, long> offsets = new Dictionary<uint, long>();
            uint maxObjectNum = 0;
            foreach (KeyValuePair<uint, long> entry in XrefEntries.offsetArray)
            {
                offsets[entry.Key] = entry.Value;
                maxObjectNum = Math.Max(maxObjectNum, entry.Key);
            }
            xrefSize = maxObjectNum + 1;

            StringBuilder xref = new StringBuilder();
            xref.AppendFormat("xref\r\n0 {0}\r\n0000000000 65535 f\r\n", xrefSize);
            for (uint num = 1; num <= maxObjectNum; num++)
            {
                long offset;
                xref.Append(offsets.TryGetValue(num, out offset) ? offset.ToString("D10") + " 00000 n\r\n" : "0000000000 00001 f\r\n");
            }

            byte[] bytes = Encoding.ASCII.GetBytes(xref.ToString());
            size = bytes.Length;
            return bytes;
        }

        public byte[] GetTrailer(uint catalogNum, uint infoNum, out Int32 size)
        {
            string trailer = String.Format("trailer\r\n<</Size {0}/Root {1} 0 R/Info {2} 0 R>>\r\nstartxref\r\n{3}\r\n%%EOF\r\n",
                                           xrefSize, catalogNum, infoNum, xrefPos);

            byte[] bytes = Encoding.ASCII.GetBytes(trailer);
            size = bytes.Length;
            return bytes;
        }

        /// <summary>
        /// The text for a literal string in WinAnsiEncoding: the bytes that are not printable
        /// ASCII, and the parentheses and backslash, are escaped, so the result is plain ASCII.
        /// </summary>
        internal static string ToPdfString(string text)
        {
            StringBuilder pdfString = new StringBuilder();
            foreach (byte b in winAnsi.GetBytes(text ?? ""))
            {
                if (b == '(' || b == ')' || b == '\\')
                    pdfString.Append('\\').Append((char)b);
                else if (b < 32 || b > 126)
                    pdfString.Append('\\').Append(Convert.ToString(b, 8).PadLeft(3, '0'));
                else
                    pdfString.Append((char)b);
            }
            return pdfString.ToString();
        }

        /// <summary>
        /// The text's bytes in WinAnsiEncoding, as the fonts' widths are indexed.
        /// </summary>
        internal static byte[] ToWinAnsi(string text)
        {
            return winAnsi.GetBytes(text ?? "");
        }

        internal static string ToPdfNumber(double number)
        {
            return number.ToString("0.##", CultureInfo.InvariantCulture);
        }
    }
    #endregion

    #region page size
    //
    // A page's width and height in points, and its margins. US Letter unless given.
    //
    public class PageSize
    {
        internal uint width;
        internal uint height;
        internal uint leftMargin;
        internal uint topMargin;
        internal uint rightMargin;
        internal uint bottomMargin;

        public PageSize() : this(612, 792)
        {
        }

        public PageSize(uint width, uint height)
        {
            this.width = width;
            this.height = height;
        }

        public void SetMargins(uint l, uint t, uint r, uint b)
        {
            leftMargin = l;
            topMargin = t;
            rightMargin = r;
            bottomMargin = b;
        }
    }
    #endregion

    #region page dictionary
    //
    // One page: its size, its fonts and images, and its own content stream.
    //
    public class PageDict : PdfObject
    {
        private uint parentNum;
        private uint contentNum;
        private PageSize pageSize;
        private Dictionary<string, uint> fonts = new Dictionary<string, uint>();
        private Dictionary<string, uint> images = new Dictionary<string, uint>();

        public uint PageWidth
        {
            get { return pageSize.width; }
        }

        public uint PageHeight
        {
            get { return pageSize.height; }
        }

        public void CreatePage(uint parentNum, PageSize pageSize)
        {
            this.parentNum = parentNum;
            this.pageSize = pageSize;
        }

        /// <summary>
        /// The content stream given with the fonts is the page's own, the one it draws.
        /// </summary>
        public void AddResource(FontDict fontDict, uint contentNum)
        {
            fonts[fontDict.resourceName] = fontDict.objectNum;
            this.contentNum = contentNum;
        }

        /// <summary>
        /// The page lists the image once, whichever content streams it is registered against,
        /// and still draws only its own stream.
        /// </summary>
        public void AddImageResource(string name, ImageDict imageDict, uint contentNum)
        {
            images[name] = imageDict.objectNum;
        }

        public byte[] GetPageDict(long filePos, out Int32 size)
        {
            StringBuilder page = new StringBuilder();
            page.AppendFormat("{0} 0 obj\r\n<</Type /Page/Parent {1} 0 R/MediaBox [0 0 {2} {3}]/Resources <</ProcSet [/PDF /Text /ImageB /ImageC]/Font <<",
                              objectNum, parentNum, pageSize.width, pageSize.height);
            foreach (KeyValuePair<string, uint> font in fonts)
            {
                page.AppendFormat("/{0} {1} 0 R", font.Key, font.Value);
            }
            page.Append(">>/XObject <<");
            foreach (KeyValuePair<string, uint> image in images)
            {
                page.AppendFormat("/{0} {1} 0 R", image.Key, image.Value);
            }
            page.AppendFormat(">>>>/Contents {0} 0 R>>\r\nendobj\r\n", contentNum);

            return GetUTF8Bytes(page.ToString(), filePos, out size);
        }
    }
    #endregion

    #region content dictionary
    //
    // A page's content stream.
    //
    public class ContentDict : PdfObject
    {
        private StringBuilder content = new StringBuilder();

        public void SetStream(string stream)
        {
            content.Append(stream);
        }

        /// <summary>
        /// Every operator stands on a line of its own, so a graphics state that is still saved
        /// ("q" with no "Q") is found by its line and restored at the end of the stream.
        /// </summary>
        public byte[] GetContentDict(long filePos, out Int32 size)
        {
            string stream = content.ToString();
            int saved = 0;
            foreach (string line in stream.Split('\n'))
            {
                if (line.Trim() == "q")
                    saved++;
                else if (line.Trim() == "Q" && saved > 0)
                    saved--;
            }
            for (; saved > 0; saved--)
            {
                stream += "Q\r\n";
            }

            string contentDict = String.Format("{0} 0 obj\r\n<</Length {1}>>\r\nstream\r\n{2}\r\nendstream\r\nendobj\r\n",
                                               objectNum, Encoding.UTF8.GetByteCount(stream), stream);

            return GetUTF8Bytes(contentDict, filePos, out size);
        }
    }
    #endregion

    #region image dictionary
    //
    // A JPEG picture, kept as it is in the file and decoded by the reader (DCTDecode).
    //
    public class ImageDict : PdfObject
    {
        public string PDFImageName;
        private byte[] jpegData;
        private int width;
        private int height;
        private int components;

        /// <summary>
        /// The width, height and colour components come from the JPEG's start-of-frame segment.
        /// </summary>
        public void CreateImageDict(string name, string file)
        {
            PDFImageName = name;
            jpegData = File.ReadAllBytes(file);

            int pos = 2;
            while (pos + 9 < jpegData.Length && jpegData[pos] == 0xFF)
            {
                byte marker = jpegData[pos + 1];
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                {
                    height = (jpegData[pos + 5] << 8) | jpegData[pos + 6];
                    width = (jpegData[pos + 7] << 8) | jpegData[pos + 8];
                    components = jpegData[pos + 9];
                    break;
                }
                pos += 2 + ((jpegData[pos + 2] << 8) | jpegData[pos + 3]);
            }
        }

        public byte[] GetImageDict(long filePos, out Int32 size)
        {
            string colorSpace = (components == 1) ? "DeviceGray" : (components == 4) ? "DeviceCMYK" : "DeviceRGB";
            string imageDict = String.Format("{0} 0 obj\r\n" +
                                             "<</Type /XObject/Subtype /Image/Name /{1}/Width {2}/Height {3}/ColorSpace /{4}" +
                                             "/BitsPerComponent 8/Filter /DCTDecode/Length {5}>>\r\n" +
                                             "stream\r\n",
                                             objectNum, PDFImageName, width, height, colorSpace, jpegData.Length);

            int headSize;
            byte[] head = GetUTF8Bytes(imageDict, filePos, out headSize);
            byte[] tail = Encoding.ASCII.GetBytes("\r\nendstream\r\nendobj\r\n");

            byte[] bytes = new byte[headSize + jpegData.Length + tail.Length];
            head.CopyTo(bytes, 0);
            jpegData.CopyTo(bytes, headSize);
            tail.CopyTo(bytes, headSize + jpegData.Length);
            size = bytes.Length;
            return bytes;
        }
    }
    #endregion

    #region page images
    //
    // The operators that draw an image.
    //
    public class PageImages
    {
        /// <summary>
        /// Saves the graphics state and draws the image scaled to width by height points, with its
        /// lower-left corner at x, y. The caller restores the state afterwards.
        /// </summary>
        public string ShowImage(string name, uint x, uint y, uint width, uint height)
        {
            return String.Format("q\r\n{0} 0 0 {1} {2} {3} cm\r\n/{4} Do\r\n", width, height, x, y, name);
        }
    }
    #endregion
}
