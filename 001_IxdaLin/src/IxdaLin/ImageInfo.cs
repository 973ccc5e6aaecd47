/*
 * Groups a page number, a vertical offset and an image file path.
 */
using System;
using System.Windows.Forms;
using PDFLibrary;

namespace IxdaLin
{
    struct ImageInfo
    {
        public Int32 pageNum;
        public UInt32 yOffset;
        public string imageFile;
    }
}
