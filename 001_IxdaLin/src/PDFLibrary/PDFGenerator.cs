using System;
using System.Collections.Generic;

using System.IO;

using System.Windows.Forms;
using System.Drawing;

namespace PDFLibrary
{
    class PDFGenerator
    {
        String pdfFilePath;

        // Each PDF file needs only one Catalog Object (DocumentCatalog)
        // Acts like a root-node of all the objects present in the file
        CatalogDict catalogDict;

        // Each PDF file needs only one Page-Tree object
        // Acts like a root-node of all the pages present in the file
        PageTreeDict pageTreeDict;

        // Standard fonts available on every page
        FontDict TimesRoman;
        FontDict TimesItalic;
        FontDict TimesBold;
        FontDict Courier;

        // Holds FILE INFORMATION (Title/Author/...) for the current PDF document
        InfoDict infoDict;

        // Holds AUXILIARY Utility functions
        Utility pdfUtility;

        List<PageDict> pageDictCollection;
        List<ImageDict> imageDictCollection;
        List<ContentDict> contentDictCollection;
        List<TextAndTables> TextAndTablesCollection;

        public PDFGenerator(String filePath)
        {
            pdfFilePath = filePath;

            // A new document numbers its objects from 1.
            PdfObject.StartDocument();
            catalogDict = new CatalogDict();
            pageTreeDict = new PageTreeDict();

            TimesRoman = new FontDict();
            TimesItalic = new FontDict();
            TimesBold = new FontDict();
            Courier = new FontDict();

            infoDict = new InfoDict();

            pageDictCollection = new List<PageDict>();
            imageDictCollection = new List<ImageDict>();

            TimesRoman.CreateFontDict("T1", "Times-Roman");
            TimesItalic.CreateFontDict("T2", "Times-Italic");
            TimesBold.CreateFontDict("T3", "Times-Bold");
            Courier.CreateFontDict("T4", "Courier");
            infoDict.SetInfo("TEST PDF", "FabriWIN", "Sample Industries, Inc.");
            pdfUtility = new Utility();

            contentDictCollection = new List<ContentDict>();
            TextAndTablesCollection = new List<TextAndTables>();
                        
        }// public PDFGenerator(String filePath)

        /// <summary>
        /// The finalizer only empties lists; no file handle is held between calls.
        /// </summary>
        ~PDFGenerator()
        {
            pageDictCollection.Clear();
            imageDictCollection.Clear();
            contentDictCollection.Clear();
            TextAndTablesCollection.Clear();
        }// ~PDFGenerator()

        public Int32 PageCount()
        {
            return pageDictCollection.Count;
        }// public Int32 PageCount()

        public void AddText(int pageNum, uint posX, uint posY, Color cellColor, Color lineColor, uint fontSize, String tableTitle,
          Align tableTitleAlign, String tableTitleFont)
        {
            // TableParams(0) with no rows draws only the title through the table path.
            AddTextTable(pageNum, posX, posY, cellColor, lineColor, fontSize, new TableParams(0), tableTitle, tableTitleAlign, tableTitleFont);
        }
        /// <summary>
        /// pageNum is 1-based and must name a page already added, otherwise the list index throws.
        /// </summary>
        public uint AddTextTable(int pageNum, uint posX, uint posY, Color cellColor, Color lineColor, uint fontSize, TableParams tableParams, String tableTitle,
            Align tableTitleAlign, String tableTitleFont, params TextTableRow []textTableRows)
        {
            // Counted by AddRow through ref across every row of this table, and returned to the
            // caller.
            uint actionRows = 0;
            tableParams.xPos = posX;
            // PDF user space has its origin at the bottom-left, so the top-based posY is flipped
            // against the page height; posY 100 on a 792-high page gives 692.
            tableParams.yPos = pageDictCollection[pageNum - 1].PageHeight - posY;
            TextAndTables texttable = new TextAndTables(new PageSize(
                pageDictCollection[pageNum - 1].PageWidth,
                pageDictCollection[pageNum - 1].PageHeight));
            // The title is drawn 3 units off posY and two points larger than the table text.
            texttable.AddText(posX, posY - 3, tableTitle, fontSize + 2, tableTitleFont, tableTitleAlign);
            texttable.SetParams(tableParams, new ColorSpec(cellColor), Align.LeftAlign, 3);
            foreach (TextTableRow textTableRow in textTableRows)
                texttable.AddRow(textTableRow, ref actionRows);
            // The table stream is appended before the text is closed, so the page content is the
            // table first and then the closing text operators.
            contentDictCollection[pageNum - 1].SetStream(texttable.EndTable(new ColorSpec(lineColor), true));
            contentDictCollection[pageNum - 1].SetStream(texttable.EndText());

            return actionRows;
        }// public uint AddTextTable(...)

        public void AddPage(double width, double height, uint L, uint T, uint R, uint B)
        {
            // The content stream is added first so that index Count in contentDictCollection
            // matches the page about to be appended.
            ContentDict contentDict = new ContentDict();
            contentDictCollection.Add(contentDict);

            PageDict pageDict = new PageDict();
            PageSize pageSize = new PageSize((uint)width, (uint)height);
            pageSize.SetMargins(L, T, R, B);
            // The page records the page-tree object number as its parent before the tree records
            // the page.
            pageDict.CreatePage(pageTreeDict.objectNum, pageSize);
            // Add the newly created Page-Dict to Page-Tree
            pageTreeDict.AddPage(pageDict.objectNum);

            // Tell --"Which page can use this resources!"
            // FONT FILE is "Indirect-Object", so the pair of object number and generation number is the right way to map it
            Int32 pageNum = pageDictCollection.Count;
            pageDict.AddResource(TimesRoman, contentDictCollection[pageNum].objectNum);
            pageDict.AddResource(TimesItalic, contentDictCollection[pageNum].objectNum);
            pageDict.AddResource(TimesBold, contentDictCollection[pageNum].objectNum);
            pageDict.AddResource(Courier, contentDictCollection[pageNum].objectNum);

            // Add it to the page-collection of this document
            pageDictCollection.Add(pageDict);
        }// public void AddPage(double width, double height, uint L, uint T, uint R, uint B)

        public void AddImage(int pageNum, String imgfilePath, uint LLX, uint LLY, uint dspWidth,
            uint dspHeight)
        {
            // A missing image file or a page number past the last page adds nothing and reports
            // nothing.
            if (File.Exists(imgfilePath) && pageNum <= pageDictCollection.Count)
            {
                ImageDict imageDict = new ImageDict();
                imageDict.CreateImageDict("IMG" + imageDictCollection.Count.ToString(), imgfilePath);

                // Every page is registered with the image against every content stream, not only
                // the target page.
                foreach (PageDict pageDict in pageDictCollection)
                {
                    foreach (ContentDict contentDict in contentDictCollection)
                        // Tell --"Which page can use this resources!"
                        // IMAGE FILE is "Indirect-Object", so the pair of object number and generation number is the right way to map it
                        pageDict.AddImageResource(imageDict.PDFImageName, imageDict, contentDict.objectNum);
                }

                PageImages pageImages = new PageImages();
                // The name is built from the count before this image is added, so it matches the
                // name given to CreateImageDict above.
                contentDictCollection[pageNum - 1].SetStream(pageImages.ShowImage("IMG" + imageDictCollection.Count.ToString(),
                    LLX, pageDictCollection[pageNum - 1].PageHeight - LLY, dspWidth, dspHeight));

                // Restores the graphics state that ShowImage saved before drawing.
                contentDictCollection[pageNum - 1].SetStream("Q\r\n");

                // Adding the image after the name is built keeps the names IMG0, IMG1 and so on in
                // step with list order.
                imageDictCollection.Add(imageDict);
            }// if(File.Exists(imgfilePath) && (pageNum <= pageDictCollection.Count))
        }// public void AddImage(int pageNum, string imgfilePath, uint LLX, uint LLY, uint dspWidth, uint dspHeight)

        /// <summary>
        /// Returns false only on IOException, so other exceptions reach the caller; the file is
        /// created fresh each time.
        /// </summary>
        public Boolean OutputPDF()
        {
            FileStream pdfFile = null;
            Int32 byteCount;

            try
            {
                pdfFile = new FileStream(pdfFilePath, FileMode.Create);
                // Write the PDF file-header
                byteCount = 0;
                pdfFile.Write(pdfUtility.GetHeader("1.5", out byteCount), 0, byteCount);

                // Write all the Pages
                byteCount = 0;

                foreach (PageDict page in pageDictCollection)
                {
                    // pdfFile.Length is passed as each object's starting byte offset, which the
                    // cross-reference table needs, so the write order fixes the offsets.
                    pdfFile.Write(page.GetPageDict(pdfFile.Length, out byteCount), 0, byteCount);
                }

                foreach (ContentDict content in contentDictCollection)
                {
                    pdfFile.Write(content.GetContentDict(pdfFile.Length, out byteCount), 0, byteCount);
                }

                pdfFile.Close();

                // Reopened in Append mode so that Length again gives the end-of-file offset for
                // the remaining objects.
                pdfFile = new FileStream(pdfFilePath, FileMode.Append);

                // Catalog Object
                pdfFile.Write(catalogDict.GetCatalogDict(pageTreeDict.objectNum, pdfFile.Length, out byteCount), 0, byteCount);

                // Page-Tree Object
                pdfFile.Write(pageTreeDict.GetPageTree(pdfFile.Length, out byteCount), 0, byteCount);

                // Font Objects
                pdfFile.Write(TimesRoman.GetFontDict(pdfFile.Length, out byteCount), 0, byteCount);
                pdfFile.Write(TimesItalic.GetFontDict(pdfFile.Length, out byteCount), 0, byteCount);
                pdfFile.Write(TimesBold.GetFontDict(pdfFile.Length, out byteCount), 0, byteCount);
                pdfFile.Write(Courier.GetFontDict(pdfFile.Length, out byteCount), 0, byteCount);

                // Write all the Images
                foreach (ImageDict image in imageDictCollection)
                {
                    pdfFile.Write(image.GetImageDict(pdfFile.Length, out byteCount), 0, byteCount);
                }

                // Info Object
                pdfFile.Write(infoDict.GetInfoDict(pdfFile.Length, out byteCount), 0, byteCount);

                // Write Cross-Reference Table for all byte-offsets of the releavnt PDF objects
                pdfFile.Write(pdfUtility.CreateXrefTable(pdfFile.Length, out byteCount), 0, byteCount);

                // Write File-Trailer
                pdfFile.Write(pdfUtility.GetTrailer(catalogDict.objectNum, infoDict.objectNum, out byteCount), 0, byteCount);

                pdfFile.Close();
                pdfFile.Dispose();
            }// try
            catch (IOException ioEx)
            {
                Console.WriteLine(ioEx.Message);
                return false;
            }
            finally
            {
                if (pdfFile != null)
                {
                    pdfFile.Dispose();
                }
            }
            return true;
        }

    }// enf of class
}
