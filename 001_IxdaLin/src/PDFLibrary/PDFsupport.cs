using System;
using System.Collections;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

namespace PDFLibrary
{
    #region Font Align Struct
    //
    // This is a text alignment structure. One row (line) has a given number of columns.
    // The horizontal alignment can be set for each column. eg. left, center, ...
    //
    public struct TextTableRow
    {
        public bool textWrap;
        public uint fontSize;
        public string fontName;

        public Align[] alignment;	// alignment situation of each column in the row
        public string[] rowText;		// text of each column in the row

        /// <summary>
        /// The arrays are stored by reference, so later changes by the caller show up in the row.
        /// The alignment array should have one entry per rowText column.
        /// </summary>
        public TextTableRow(bool bTextWrap, uint iFontSize, string strFontName,
            Align[] aAlignment, params string[] strRowText)
        {
            textWrap = bTextWrap;
            fontSize = iFontSize;
            fontName = strFontName;

            alignment = aAlignment;
            rowText = strRowText;
        }
    }
    #endregion

    #region Nested Classes
    //
    // This class holds the cross-reference offsets of the pdf file.
    //
    internal class XrefEntries
    {
        /// <summary>
        /// The list is static, so each new XrefEntries replaces it for every user and drops any
        /// offsets already collected.
        /// </summary>
        internal static System.Collections.ArrayList offsetArray;
        internal XrefEntries()
        {
            offsetArray = new System.Collections.ArrayList();
        }
    }

    
    #endregion

    #region catalog dictionary
    //
    // This class is used to make a catalog object.
    // The construct function is not defined so the compiler will produce a default
    // construct function.
    //
    public class CatalogDict : PdfObject
    {
        private string catalog;

        //
        // This public member function is used to get a catalog dictionary.
        //
        public byte[] GetCatalogDict(uint refPageTree, long filePos, out Int32 size)
        {
            Exception ex = new Exception(" In CatalogDict.GetCatalogDict(), PageTree.objectNum Invalid");

            // Object 0 is reserved in a PDF cross-reference table, so a valid page tree number
            // starts at 1.
            if (refPageTree < 1)
                throw ex;

            // With objectNum 1 and refPageTree 2 this gives "1 0 obj\r\n<</Type
            // /Catalog/Lang(EN-US)/Pages 2 0 R>>\r\nendobj\r\n".
            catalog = String.Format("{0} 0 obj\r\n" +
                                    "<</Type /Catalog" +
                                    "/Lang(EN-US)" +
                                    "/Pages {1} 0 R>>\r\n" +
                                    "endobj\r\n",
                                    objectNum,
                                    refPageTree);

            return GetUTF8Bytes(catalog, filePos, out size);
        }
    }
    #endregion // done catalog dictionary
}
