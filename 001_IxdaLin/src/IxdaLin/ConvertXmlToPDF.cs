/*
 * Turns a nesting job XML report into a PDF. MakePDF loads the XML and picks a layout from the
 * first xml-stylesheet instruction, or barcode-labels-only when no shts element exists. It then
 * calls the Make* section builders in a fixed order. Every builder takes pageNum, yOffset and
 * xOffset by ref, so one cursor runs through the whole document: y grows downward from pageTop,
 * and a page is added once y would pass pageHeight - pageBottom. The builders share pdfGenerator,
 * XmlJobFilePath (the folder used to resolve relative picture names) and hasStackSummary.
 * DeleteXmlJobFile removes the generated PDFs, or every file the XML refers to.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml;
using PDFLibrary;

namespace IxdaLin
{
    /// <summary>
    /// Each MakePDF call builds one document. The Make* helpers may only run inside MakePDF,
    /// because they all write through pdfGenerator, which exists only during that call.
    /// </summary>
    class ConvertXmlToPDF
    {
        /// <summary>
        /// Page size in PDF units. MakePartsLabel converts inches with a factor of 72, so 612 x 792
        /// is 8.5 x 11 inches. Every page this class adds uses these two values.
        /// </summary>
        private uint pageWidth = 612;
        /// <summary>
        /// The usable bottom is pageHeight - pageBottom, which is 752 with the defaults. Every fit
        /// test in the section builders compares a projected y against that limit.
        /// </summary>
        private uint pageHeight = 792;
        /// <summary>
        /// The y where content restarts after each page break. MakePDF changes it to 36 for
        /// barcode-only files and never restores it, so the change stays on this instance for later
        /// calls.
        /// </summary>
        private uint pageTop = 40;
        /// <summary>
        /// Subtracted from pageHeight to give the lowest y that content may reach. MakePDF sets it
        /// to 36, together with pageTop, for barcode-only files.
        /// </summary>
        private uint pageBottom = 40;
        /// <summary>
        /// The starting x of every section. MakeNCFileLabel and MakeNextOperationLabel also return
        /// x to this value when they break to a new page.
        /// </summary>
        private uint pageLeft = 40;
        /// <summary>
        /// Text size for tables. fontSize + fontInCellOffset = 12 is the height of one table row
        /// throughout the class, so most cursor steps are multiples of 12.
        /// </summary>
        private uint fontSize = 7;
        /// <summary>
        /// Added to fontSize to get the row height. Half of the sum (12 / 2 = 6) is the spacer used
        /// for the blank rows between tables.
        /// </summary>
        private uint fontInCellOffset = 5;

        /// <summary>
        /// Set by MakePDF only for style 2 reports that contain /report/stk_summary. While it is
        /// true, MakeSheets skips the per-sheet stack sections, and MakeStackSummary prints that
        /// data on its own pages. MakePDF resets it at the end of every call.
        /// </summary>
        private bool hasStackSummary = false;
        /// <summary>
        /// Static, so it is shared by all instances. Because it is true, MakeSheets starts every
        /// sheet after the first on a new page, whatever room is left.
        /// </summary>
        private static bool SeperatePageSheet = true;

        public bool ShowMessage = true;

        //job name must have part id and sheet id.
        //This will be used for XSL style sheet conversion.
        public string XmlJobFilePath = "";

        /// <summary>
        /// Created fresh in MakePDF and set to null when MakePDF finishes, whether it succeeded or
        /// not.
        /// </summary>
        public PDFGenerator pdfGenerator;
        /// <summary>
        /// Rooted paths come back unchanged. Relative names get XmlJobFilePath prepended; MakePDF
        /// sets that path to end with a backslash. Example: "a.jpg" with XmlJobFilePath "C:\jobs\"
        /// gives "C:\jobs\a.jpg".
        /// </summary>
        private String GetFileWithPathName(String strFile)
        {
            if (System.IO.Path.IsPathRooted(strFile))
            {
                return strFile;
            }
            return XmlJobFilePath + strFile;
        }
        /// <summary>
        /// "./name" selects only the first direct child with that name. A missing child gives
        /// strDefault, while a present but empty child gives "". A name containing XPath syntax is
        /// passed through as part of the expression.
        /// </summary>
        private String GetChildNodeText(System.Xml.XmlNode xmlNode, String strChildName, String strDefault)
        {
            String strCmd = String.Format("./{0}", strChildName);
            System.Xml.XmlNode xnodeIt = xmlNode.SelectSingleNode(strCmd);
            if (xnodeIt == null)
            {
                return strDefault;
            }
            return xnodeIt.InnerText;
        }
        /// <summary>
        /// Same lookup as the three-argument overload, with "" as the fallback. Callers can
        /// therefore concatenate the result without a null check.
        /// </summary>
        private String GetChildNodeText(System.Xml.XmlNode xmlNode, String strChildName)
        {
            String strCmd = String.Format("./{0}", strChildName);
            System.Xml.XmlNode xnodeIt = xmlNode.SelectSingleNode(strCmd);
            if (xnodeIt == null)
            {
                return "";
            }
            return xnodeIt.InnerText;
        }
        /// <summary>
        /// Returns strValue unchanged; length plays no part. Labels passed through it keep their
        /// natural text and width.
        /// </summary>
        private String GetString(String strValue, int length)
        {
            return strValue;
        }
        /// <summary>
        /// Centred on pageWidth / 2 = 306 and placed at the current y. It then moves the cursor 20
        /// down. When the node is missing it returns false without drawing or moving the cursor.
        /// </summary>
        private bool MakeJobName(System.Xml.XmlNode jobName, ref int pageNum, ref uint yOffset, ref uint xOffset)
        {
            if (jobName == null)
            {
                return false;
            }
            pdfGenerator.AddText(pageNum, pageWidth / 2, yOffset, Color.White, Color.Black, 12, "NEST JOB NAME: " + jobName.InnerText, Align.CenterAlign, "T3");
            yOffset += 20;
            return true;
        }

        /// <summary>
        /// Right-aligned against x = 540 at the current y. It moves the cursor 20 down so that
        /// MakeJobName, called next, sits below it. A missing node leaves the cursor where it was.
        /// </summary>
        private bool MakeTimeStamp(System.Xml.XmlNode timeStampNode, ref int pageNum, ref uint yOffset, ref uint xOffset)
        {
            if (timeStampNode == null)
            {
                return false;
            }
            pdfGenerator.AddText(pageNum, 540, yOffset, Color.White, Color.Black, fontSize, timeStampNode.InnerText, Align.RightAlign, "T1");
            yOffset += 20;
            return true;
        }

        /// <summary>
        /// Writes the job-level parameter table with two columns of 150 and 350, and then the
        /// optional next-operation row and its barcode. On return yOffset is below everything
        /// written plus a 30-unit gap. Rows are queued in rowList and written with one AddTextTable
        /// call. The cursor then advances by the row count that call returns.
        /// </summary>
        private bool MakeNestingParameters(System.Xml.XmlNode n_paramsNode, ref int pageNum, ref uint yOffset, ref uint xOffset)
        {
            if (n_paramsNode == null)
            {
                return false;
            }
            List<TextTableRow> rowList = new List<TextTableRow>();
            Align[] columnaligns = { Align.LeftAlign, Align.LeftAlign};

            string strTitle = "NESTING PARAMETERS";
            //First prepare the first row
            foreach (System.Xml.XmlNode xmlNode in n_paramsNode.ChildNodes)
            {
                if (xmlNode.Name == "units")
                {
                    rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[]{"UNIT: ", xmlNode.InnerText}));
                }
                else if (xmlNode.Name == "total_shts")
                {
                    rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "TOTAL SHEETS: ", xmlNode.InnerText }));
                }
                else if (xmlNode.Name == "dis_bet_prts")
                {
                    rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "DISTANCE BETWEEN PARTS: ", xmlNode.InnerText }));
                }
                else if (xmlNode.Name == "conn_dis")
                {
                    rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "CONNECTING DISTANCE:", xmlNode.InnerText }));
                }
            }

            // Every total_prts value is joined with a trailing space, so values 3 and 5 give "3 5
            // ". No matches gives an empty cell, not a missing row.
            string strTotalParts = "";
            System.Xml.XmlNodeList xnList = n_paramsNode.SelectNodes("./prts_total/total_prts");
            foreach (System.Xml.XmlNode xnodeIt in xnList)
            {
                strTotalParts += xnodeIt.InnerText + " ";
            }
            rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "TOTAL PARTS:", strTotalParts }));

            // job_name must exist under n_params. If it is missing, InnerText on null throws, and
            // MakePDF's catch ends the whole conversion with false.
            System.Xml.XmlNode jobName = n_paramsNode.SelectSingleNode("job_name");
            rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "JOB NAME:", jobName.InnerText }));

            //Add to document
            uint rowsAdded = pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, Color.White, Color.Black, fontSize, 
                new TableParams(2, fontSize + fontInCellOffset, 150, 350),
                strTitle, Align.LeftAlign, "T3", rowList.ToArray());

            // Example: six rows reported by AddTextTable move y down by 6 x 12 = 72.
            yOffset += ((fontSize + fontInCellOffset) * rowsAdded);

            // The list is emptied so the next-operation table below starts with no rows from the
            // parameter table.
            if (rowList.Count > 0)
            {
                rowList.Clear();
            }


            // headYOfset tracks the bottom of the next-operation block on its own, so the fit test
            // below checks it rather than yOffset.
            uint headYOfset = yOffset;
            // Title used for the next-operation table. It stays empty if the row has to move to a
            // new page, and is set to a single space just before the table is written.
            string strNextOPInfo = "";
            // Counts the rows AddTextTable reports for the next-operation table. The cursor
            // advance is computed from this count.
            uint intNextOPRows = 0;

            //add white row
            yOffset += (fontSize + fontInCellOffset) / 2;

            //get next operation and add
            System.Xml.XmlNode nextOP = n_paramsNode.SelectSingleNode("next_operation");
            // The next-operation row is optional. Without it, only the barcode lookup and the
            // 30-unit gap follow.
            if (nextOP != null)
            {

                // The fit test asks for room for two rows, 2 x 12 = 24. For example, headYOfset
                // 720 gives 744 < 752, which fits, while 730 gives 754 and forces a new page.
                if (headYOfset + 2 * (fontSize + fontInCellOffset) < pageHeight - pageBottom)
                {
                    rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "NEXT OPERATION:", nextOP.InnerText }));
                    headYOfset += (fontSize + fontInCellOffset);
                }
                else
                {
                    // Overflow path: pending rows are written on the current page first. Then a
                    // page is added, the row is queued again, and both cursors restart at pageTop.
                    pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, Color.White, Color.Black, fontSize, 
                        new TableParams(2, fontSize + fontInCellOffset, 150, 350),
                        strNextOPInfo, Align.LeftAlign, "T3", rowList.ToArray());

                    pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                    pageNum++;

                    rowList.Clear();
                    rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "NEXT OPERATION:", nextOP.InnerText }));
                    strNextOPInfo = "";
                    yOffset = pageTop;
                    headYOfset = yOffset;
                }


                // The table title is a single space. This table passes White for both colour
                // arguments, where the parameter table above passes White and Black.
                strNextOPInfo = " ";
                intNextOPRows += pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, Color.White, Color.White, fontSize, 
                    new TableParams(2, fontSize + fontInCellOffset, 150, 350), 
                    strNextOPInfo, Align.LeftAlign, "T3", rowList.ToArray());

                yOffset += ((fontSize + fontInCellOffset) * intNextOPRows);
                rowList.Clear();
            }

            // The barcode comes right after the text. The node may be absent;
            // MakeNextOperationLabel then returns without moving the cursor.
            MakeNextOperationLabel(n_paramsNode.SelectSingleNode("next_operation_barcode"), ref pageNum, ref yOffset, ref xOffset);
            
            yOffset += 30;
            return true;
        }

        /// <summary>
        /// Writes the sheet parameter table (unit, sheet name, program, machine, comment), then the
        /// NC file table and barcode. When repType is 1, the next-operation row and barcode follow
        /// as well. repType 1 is used when MakePDF passes the NC report root; repType 2 is used for
        /// each sht_info from MakeSheets. Each field looks first for a short child name and then
        /// for an n_params path, so both XML layouts are served.
        /// </summary>
        private bool MakeSheetParameters(System.Xml.XmlNode nodeIt, ref int pageNum, ref uint yOffset, ref uint xOffset, int repType)
        {
            if (nodeIt == null)
            {
                return false;
            }
            List<TextTableRow> rowList = new List<TextTableRow>();
            Align[] columnaligns = { Align.LeftAlign, Align.LeftAlign };

            // 20 units of space before the section. If that alone passes the bottom limit, the
            // section starts at pageTop on a new page.
            yOffset += 20;

            if (yOffset > pageHeight-pageBottom)
            {
                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                pageNum++;
                yOffset = pageTop;
            }

            // headYOfset projects where the bottom of the queued rows will be. yOffset stays at
            // the table's top until the rows are written.
            uint headYOfset = yOffset;

            // Totals rows reported by AddTextTable, both from overflow writes and from the final
            // write. The cursor advance after the table is based on it.
            uint rowsAdded = 0;

            string strTableTitle = "PARAMETERS";
            // The unit always comes from the document root's n_params/units, even when nodeIt is a
            // sheet. A root without it throws when InnerText is read, which fails the conversion.
            System.Xml.XmlNode valueNode = nodeIt.OwnerDocument.DocumentElement.SelectSingleNode("./n_params/units");
            // This is the fit-or-flush pattern repeated for each row below. If two rows (24 units)
            // still fit above the limit, the row is queued and the projection grows by 12.
            // Otherwise the queued rows are written under the current title, a page is added, this
            // row is queued again, and the title is blanked so the continued table has no heading.
            // Both cursors then return to pageTop.
            if (headYOfset + 2 * (fontSize + fontInCellOffset) < pageHeight - pageBottom)
            {
                rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "UNIT: ", valueNode.InnerText }));
                headYOfset += (fontSize + fontInCellOffset);
            }
            else
            {
                rowsAdded += pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, Color.White, Color.Black, fontSize,
                    new TableParams(2, fontSize + fontInCellOffset, 100, 400),
                    strTableTitle, Align.LeftAlign, "T3", rowList.ToArray());

                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                pageNum++;

                rowList.Clear();
                rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "UNIT: ", valueNode.InnerText }));
                strTableTitle = "";
                yOffset = pageTop;
                headYOfset = yOffset;
            }

            //just print out the part params
            valueNode = nodeIt.SelectSingleNode("./sht_name");
            // NC reports name the field sheet_name, while sheet nodes use sht_name. If neither
            // exists, the InnerText read below throws.
            if (valueNode == null)
            {
                valueNode = nodeIt.SelectSingleNode("./sheet_name");
            }
            if (headYOfset + 2 * (fontSize + fontInCellOffset) < pageHeight - pageBottom)
            {
                rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "SHEET NAME: ", valueNode.InnerText }));
                headYOfset += (fontSize + fontInCellOffset);
            }
            else
            {
                rowsAdded += pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, Color.White, Color.Black, fontSize,
                    new TableParams(2, fontSize + fontInCellOffset, 100, 400),
                    strTableTitle, Align.LeftAlign, "T3", rowList.ToArray());

                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                pageNum++;

                rowList.Clear();
                rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "SHEET NAME: ", valueNode.InnerText }));
                strTableTitle = "";
                yOffset = pageTop;
                headYOfset = yOffset;
            }

            valueNode = nodeIt.SelectSingleNode("./prog");
            // Falls back to the n_params copy of the program when there is no prog child. The same
            // two-step lookup is used for mac, sht_comment and ncfile_name.
            if (valueNode == null)
            {
                valueNode = nodeIt.SelectSingleNode("./n_params/program");
            }
            if (headYOfset + 2 * (fontSize + fontInCellOffset) < pageHeight - pageBottom)
            {
                rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "PROGRAM: ", valueNode.InnerText }));
                headYOfset += (fontSize + fontInCellOffset);
            }
            else
            {
                pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, Color.White, Color.Black, fontSize,
                    new TableParams(2, fontSize + fontInCellOffset, 100, 400),
                    strTableTitle, Align.LeftAlign, "T3", rowList.ToArray());

                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                pageNum++;

                rowList.Clear();
                rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "PROGRAM: ", valueNode.InnerText }));
                strTableTitle = "";
                yOffset = pageTop;
                headYOfset = yOffset;
            }

            valueNode = nodeIt.SelectSingleNode("./mac");
            // A sheet node carries mac directly, while the NC root keeps the machine under
            // n_params.
            if (valueNode == null)
            {
                valueNode = nodeIt.SelectSingleNode("./n_params/machine");
            }
            if (headYOfset + 2 * (fontSize + fontInCellOffset) < pageHeight - pageBottom)
            {
                rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "MACHINE: ", valueNode.InnerText }));
                headYOfset += (fontSize + fontInCellOffset);
            }
            else
            {
                pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, Color.White, Color.Black, fontSize,
                    new TableParams(2, fontSize + fontInCellOffset, 100, 400),
                    strTableTitle, Align.LeftAlign, "T3", rowList.ToArray());

                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                pageNum++;

                rowList.Clear();
                rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "MACHINE: ", valueNode.InnerText }));
                strTableTitle = "";
                yOffset = pageTop;
                headYOfset = yOffset;
            }

            valueNode = nodeIt.SelectSingleNode("./sht_comment");
            // The comment row is the last one of the first table. If both lookups miss, the
            // InnerText read throws.
            if (valueNode == null)
            {
                valueNode = nodeIt.SelectSingleNode("./n_params/sht_comment");
            }
            if (headYOfset + 2 * (fontSize + fontInCellOffset) < pageHeight - pageBottom)
            {
                rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "COMMENT: ", valueNode.InnerText }));
                headYOfset += (fontSize + fontInCellOffset);
            }
            else
            {
                pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, Color.White, Color.Black, fontSize,
                    new TableParams(2, fontSize + fontInCellOffset, 100, 400),
                    strTableTitle, Align.LeftAlign, "T3", rowList.ToArray());

                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                pageNum++;

                rowList.Clear();
                rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "COMMENT: ", valueNode.InnerText }));
                strTableTitle = "";
                yOffset = pageTop;
                headYOfset = yOffset;
            }


            // Writes whatever is still queued, with the title left by the overflow logic:
            // "PARAMETERS", or empty if the table continued on a new page.
            rowsAdded += pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, Color.White, Color.Black, fontSize,
                new TableParams(2, fontSize + fontInCellOffset, 100, 400),
                strTableTitle, Align.LeftAlign, "T3", rowList.ToArray());

            // Example: five rows reported, plus none from overflow writes, moves y down by 5 x 12
            // = 60.
            yOffset += ((fontSize + fontInCellOffset) * rowsAdded);

            rowList.Clear();

            //add white row
            rowsAdded = 0;
            // Half-row spacer of (7 + 5) / 2 = 6 units between the parameter table and the NC file
            // table.
            yOffset += (fontSize + fontInCellOffset) / 2;


            valueNode = nodeIt.SelectSingleNode("./ncfile_name");
            // The NC file name is read the same two ways as the fields above. If both are missing,
            // the read throws.
            if (valueNode == null)
            {
                valueNode = nodeIt.SelectSingleNode("./n_params/ncfile_name");
            }
            if (headYOfset + 2 * (fontSize + fontInCellOffset) < pageHeight - pageBottom)
            {
                rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "NC FILE NAME: ", valueNode.InnerText }));
                headYOfset += (fontSize + fontInCellOffset);
            }
            else
            {
                pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, Color.White, Color.Black, fontSize,
                    new TableParams(2, fontSize + fontInCellOffset, 100, 400),
                    strTableTitle, Align.LeftAlign, "T3", rowList.ToArray());

                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                pageNum++;

                rowList.Clear();
                rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "NC FILE NAME: ", valueNode.InnerText }));
                strTableTitle = "";
                yOffset = pageTop;
                headYOfset = yOffset;
            }

            // Set to a single space for this one-row table, which is written with White for both
            // colour arguments.
            strTableTitle = " ";

            rowsAdded += pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, Color.White, Color.White, fontSize, 
                new TableParams(2, fontSize + fontInCellOffset, 100, 400), 
                strTableTitle, Align.LeftAlign, "T3", rowList.ToArray());

            yOffset += ((fontSize + fontInCellOffset) * rowsAdded);

            // The list is emptied so the optional next-operation table starts with no rows.
            rowList.Clear();
            //separate label code from text code
            MakeNCFileLabel(nodeIt, ref pageNum, ref yOffset, ref xOffset, repType);


            // Only NC reports (repType 1) print a next operation here. For per-sheet calls in
            // styles 3 and 2, MakeNestingParameters has already written the job-level next
            // operation.
            if (1 == repType)
            {
                rowsAdded = 0;
                //add white row
                yOffset += (fontSize + fontInCellOffset) / 2;

                // Read from n_params under the report root. It is optional, and without it only
                // the barcode lookup follows.
                System.Xml.XmlNode next_operation = nodeIt.SelectSingleNode("./n_params/next_operation");
                if (next_operation != null)
                {
                    // The same two-row fit test as above. headYOfset still carries the projection
                    // from the parameter table, so the test can be stricter than the page position
                    // requires.
                    if (headYOfset + 2 * (fontSize + fontInCellOffset) < pageHeight - pageBottom)
                    {
                        rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "NEXT OPERATION:", next_operation.InnerText }));
                        headYOfset += (fontSize + fontInCellOffset);
                    }
                    else
                    {
                        pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, Color.White, Color.Black, fontSize,
                            new TableParams(2, fontSize + fontInCellOffset, 100, 400),
                            strTableTitle, Align.LeftAlign, "T3", rowList.ToArray());

                        pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                        pageNum++;

                        rowList.Clear();
                        rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "NEXT OPERATION:", next_operation.InnerText }));
                        strTableTitle = "";
                        yOffset = pageTop;
                        headYOfset = yOffset;
                    }

                    // The title is reset to a single space before writing, even if the overflow
                    // branch blanked it.
                    strTableTitle = " ";
                    rowsAdded += pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, Color.White, Color.White, fontSize, 
                        new TableParams(2, fontSize + fontInCellOffset, 100, 400), 
                        strTableTitle, Align.LeftAlign, "T3", rowList.ToArray());

                    yOffset += ((fontSize + fontInCellOffset) * rowsAdded);

                    rowList.Clear();
                }

                // The barcode is looked up under n_params and drawn under the next-operation text.
                // A missing node skips it.
                MakeNextOperationLabel(nodeIt.SelectSingleNode("./n_params/next_operation_barcode"), ref pageNum, ref yOffset, ref xOffset);
            }

            return true;
        }


        /// <summary>
        /// Builds a four-column label/value table (widths 100, 150, 100, 150) with six rows of
        /// sheet layout data. It uses the same fit-or-flush paging as MakeSheetParameters. The
        /// cursor ends below the rows reported by the last AddTextTable call.
        /// </summary>
        private bool MakeLayoutInformation(System.Xml.XmlNode nodeIt, ref int pageNum, ref uint yOffset, ref uint xOffset)
        {
            if (nodeIt == null)
            {
                return false;
            }
            List<TextTableRow> rowList = new List<TextTableRow>();

            // 20 units of space before the section, with a page break if that space already passes
            // the bottom limit.
            yOffset += 20;

            if (yOffset > pageHeight-pageBottom)
            {
                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                pageNum++;

                yOffset = pageTop;
            }

            // An array of four default Align values; unlike the other tables, these columns get no
            // explicit alignment.
            Align[] columnaligns = new Align[4];

            uint headYOfset = yOffset;

            //First prepare the first row
            string strTableTitle = "SHEET LAYOUT INFORMATION";

            // Every field defaults to "", so a missing XML child prints an empty cell rather than
            // failing.
            string strSheetSize = "";
            string strSheetUtil = "";
            string strMatGroup = "";
            string strMatType = "";
            string strSheetArea = "";
            string strPartArea = "";
            string strThickness = "";
            string strCutArea = "";

            System.Xml.XmlNodeList items = nodeIt.ChildNodes;
            // Each field accepts two spellings, one per report layout. If both spellings or
            // duplicates appear, the last matching child in document order wins.
            foreach (System.Xml.XmlNode xmlNode in items)
            {
                if (xmlNode.Name == "sht_size")
                {
                    strSheetSize = xmlNode.InnerText;
                }
                else if (xmlNode.Name == "utilization" || xmlNode.Name == "sht_util")
                {
                    strSheetUtil = xmlNode.InnerText;
                }
                else if (xmlNode.Name == "materialGroup" || xmlNode.Name == "mat_group")
                {
                    strMatGroup = xmlNode.InnerText;
                }
                else if (xmlNode.Name == "material" || xmlNode.Name == "mat_type")
                {
                    strMatType = xmlNode.InnerText;
                }
                else if (xmlNode.Name == "totalarea" || xmlNode.Name == "sht_area")
                {
                    strSheetArea = xmlNode.InnerText;
                }
                else if (xmlNode.Name == "partarea" || xmlNode.Name == "total_prt_area")
                {
                    strPartArea = xmlNode.InnerText;
                }
                else if (xmlNode.Name == "thickness")
                {
                    strThickness = xmlNode.InnerText;
                }
                else if (xmlNode.Name == "cutarea" || xmlNode.Name == "cut_area")
                {
                    strCutArea = xmlNode.InnerText;
                }
            }

            // These row tests need only one row of room (12 units): 740 + 12 = 752 is not below
            // 752, so a row at 740 goes to a new page.
            if (headYOfset + (fontSize + fontInCellOffset) < pageHeight - pageBottom)
            {
                rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "SHEET SIZE: ", strSheetSize, "SHEET UTILIZATION: ", strSheetUtil }));
                headYOfset += (fontSize + fontInCellOffset);
            }
            else
            {
                pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, Color.White, Color.Black, fontSize,
                    new TableParams(4, fontSize + fontInCellOffset, 100, 150, 100, 150),
                    strTableTitle, Align.LeftAlign, "T3", rowList.ToArray());

                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                pageNum++;

                rowList.Clear();
                rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "SHEET SIZE: ", strSheetSize, "SHEET UTILIZATION: ", strSheetUtil }));
                strTableTitle = "";
                yOffset = pageTop;
                headYOfset = yOffset;
            }

            if (headYOfset + (fontSize + fontInCellOffset) < pageHeight - pageBottom)
            {
                rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "MATERIAL GROUP: ", strMatGroup, "MATERIAL TYPE: ", strMatType }));
                headYOfset += (fontSize + fontInCellOffset);
            }
            else
            {
                pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, Color.White, Color.Black, fontSize,
                    new TableParams(4, fontSize + fontInCellOffset, 100, 150, 100, 150),
                    strTableTitle, Align.LeftAlign, "T3", rowList.ToArray());

                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                pageNum++;

                rowList.Clear();
                rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "MATERIAL GROUP: ", strMatGroup, "MATERIAL TYPE: ", strMatType }));
                strTableTitle = "";
                yOffset = pageTop;
                headYOfset = yOffset;
            }


            if (headYOfset + (fontSize + fontInCellOffset) < pageHeight - pageBottom)
            {
                rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "SHEET AREA: ", strSheetArea, "TOTAL PART AREA: ", strPartArea }));
                headYOfset += (fontSize + fontInCellOffset);
            }
            else
            {
                pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, Color.White, Color.Black, fontSize,
                    new TableParams(4, fontSize + fontInCellOffset, 100, 150, 100, 150),
                    strTableTitle, Align.LeftAlign, "T3", rowList.ToArray());

                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                pageNum++;

                rowList.Clear();
                rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "SHEET AREA: ", strSheetArea, "TOTAL PART AREA: ", strPartArea }));
                strTableTitle = "";
                yOffset = pageTop;
                headYOfset = yOffset;
            }

            if (headYOfset + (fontSize + fontInCellOffset) < pageHeight - pageBottom)
            {
                rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "THICKNESS: ", strThickness, "CUT AREA: ", strCutArea }));
                headYOfset += (fontSize + fontInCellOffset);
            }
            else
            {
                pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, Color.White, Color.Black, fontSize,
                    new TableParams(4, fontSize + fontInCellOffset, 100, 150, 100, 150),
                    strTableTitle, Align.LeftAlign, "T3", rowList.ToArray());

                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                pageNum++;

                rowList.Clear();
                rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "THICKNESS: ", strThickness, "CUT AREA: ", strCutArea }));
                strTableTitle = "";
                yOffset = pageTop;
                headYOfset = yOffset;
            }


            // Clamp values are joined with ", ", so clamps A, B and C print as "A, B, C". No clamp
            // nodes leaves the cell empty.
            string sClamps = "";
            string strCount = "";

            System.Xml.XmlNodeList nodeLists = nodeIt.SelectNodes("./clamp_loca/clamp");
            if (nodeLists != null && nodeLists.Count > 0)
            {
                sClamps = nodeLists[0].InnerText;
                for (int intCol = 1; intCol < nodeLists.Count; intCol++)
                {
                    sClamps += ", " + nodeLists[intCol].InnerText;
                }
            }

            // no_shts is optional, and without it the count cell is empty.
            System.Xml.XmlNode numNode = nodeIt.SelectSingleNode("./no_shts");
            if (numNode != null)
            {
                strCount = numNode.InnerText;
            }


            if (headYOfset + (fontSize + fontInCellOffset) < pageHeight - pageBottom)
            {
                rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "NUMBER OF SHEETS: ", strCount, "CLAMP LOCATIONS: ", sClamps }));
                headYOfset += (fontSize + fontInCellOffset);
            }
            else
            {
                pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, Color.White, Color.Black, fontSize,
                    new TableParams(4, fontSize + fontInCellOffset, 100, 150, 100, 150),
                    strTableTitle, Align.LeftAlign, "T3", rowList.ToArray());

                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                pageNum++;

                rowList.Clear();
                rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "NUMBER OF SHEETS: ", strCount, "CLAMP LOCATIONS: ", sClamps }));
                strTableTitle = "";
                yOffset = pageTop;
                headYOfset = yOffset;
            }


            // The last row checks for two rows of room and does not advance headYOfset, because
            // nothing is queued after it.
            if (headYOfset + 2 * (fontSize + fontInCellOffset) < pageHeight - pageBottom)
            {
                // est_time and laserMaterialName use the "" fallback, so a missing child leaves an
                // empty cell.
                rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "ESTIMATED SHEET RUN TIME: ", GetChildNodeText(nodeIt, "est_time", ""), "LASER MATERIAL NAME:", GetChildNodeText(nodeIt, "laserMaterialName", "") }));
            }
            else
            {
                pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, Color.White, Color.Black, fontSize,
                    new TableParams(4, fontSize + fontInCellOffset, 100, 150, 100, 150),
                    strTableTitle, Align.LeftAlign, "T3", rowList.ToArray());

                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                pageNum++;

                rowList.Clear();
                rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "ESTIMATED SHEET RUN TIME: ", GetChildNodeText(nodeIt, "est_time", ""), "LASER MATERIAL NAME:", GetChildNodeText(nodeIt, "laserMaterialName", "") }));
                strTableTitle = "";
                yOffset = pageTop;
                headYOfset = yOffset;
            }

            // Writes the pending rows. The rows it reports, times 12, give the cursor advance:
            // four rows move y by 48.
            uint retValue = pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, Color.White, Color.Black, fontSize,
                new TableParams(4, fontSize + fontInCellOffset, 100, 150, 100, 150),
                strTableTitle, Align.LeftAlign, "T3", rowList.ToArray());

            yOffset += ((fontSize + fontInCellOffset) * retValue);

            rowList.Clear();

            return true;
        }

        /// <summary>
        /// Lays out parts two per block row. An odd-numbered part (1, 3, 5...) starts a row on the
        /// left: it draws the four-column cell table and then its picture and text. The even part
        /// that follows fills the right half, and only then does the cursor move down one block.
        /// Both halves share line counts, so their comment and WO/router lines stay on the same
        /// rows.
        /// </summary>
        private bool MakePartsInformation(System.Xml.XmlNode nodeIt, ref int pageNum, ref uint yOffset, ref uint xOffset)
        {
            if (nodeIt == null)
            {
                return false;
            }
            List<TextTableRow> rowList = new List<TextTableRow>();

            // 20 units of space, with a page break when that space already passes the bottom
            // limit.
            yOffset += 20;

            if (yOffset > pageHeight-pageBottom)
            {
                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                pageNum++;

                yOffset = pageTop;
            }

            Align[] columnaligns = { Align.LeftAlign, Align.LeftAlign, Align.LeftAlign, Align.LeftAlign };

            uint headYOfset = yOffset;

            string strTableTitle = "PART INFORMATION";

            uint imageHeight = 80;
            uint imageWidth = 80;
            uint line1Width = 170;
            uint line2Width = 80;
            // Block height is max(12 x 12, 80) = 144 with the defaults, so each pair of parts
            // takes 144 units of height.
            uint blockHeight = Math.Max(12 * (fontSize + fontInCellOffset), imageHeight);
            // The default line pitch inside a block is 144 / 10 = 14.
            uint maxCharHeight = blockHeight / 10; //10 is max chars row
            // Passed only to GetString, which does not use it.
            int maxCharWidth = 15;  //10 is max chars row + 5 line-wrap


            // 1-based number of the part being drawn. It also decides whether the part goes in the
            // left half (odd) or the right half (even).
            int partsAdded = 1;

            //Add the table bargain
            headYOfset = yOffset;

            // One row of two empty strings serves as the cell template. Each left-half part
            // redraws it with block height 144 and column widths 170, 80, 170, 80.
            rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "", "" }));
            // The title is plain text at the section top, and the first block's table starts at
            // the same y.
            pdfGenerator.AddText(pageNum, xOffset, headYOfset, Color.White, Color.Black, fontSize, strTableTitle, Align.LeftAlign, "T3");

            //create the columns here
            System.Xml.XmlNodeList nodeList = nodeIt.SelectNodes("./prts/prt_info");
            List<String[]> strPrtNames = new List<string[]>();
            List<String[]> strPrtComments = new List<String[]>();
            List<String[]> strPrtWO = new List<String[]>();
            List<String[]> strPrtROUTE = new List<String[]>();

            // Every part's name, comment, WO and router text is split into lines up front.
            // TextAndTables.GetLines receives usable widths of 164, 161, 71 and 71, so the loop
            // below can compare a part with its partner before drawing either one.
            if (nodeList.Count > 0)
            {
                // Used only to measure line breaks; nothing from it is written to the PDF.
                TextAndTables tableCreator = new TextAndTables(new PageSize());
                foreach (System.Xml.XmlNode nodeItem in nodeList)
                {
                    strPrtNames.Add(tableCreator.GetLines(GetString("PART NAME: ", maxCharWidth) + GetChildNodeText(nodeItem, "prt_name"), fontSize, "T1", line1Width - 6));
                    strPrtComments.Add(tableCreator.GetLines(GetString("COMMENT: ", maxCharWidth) + GetChildNodeText(nodeItem, "prt_comment"), fontSize, "T1", line1Width - 9));
                    strPrtWO.Add(tableCreator.GetLines(GetString("WO No: ", maxCharWidth) + GetChildNodeText(nodeItem, "wo_number"), fontSize, "T1", line2Width - 9));
                    strPrtROUTE.Add(tableCreator.GetLines(GetString("ROUTER No: ", maxCharWidth) + GetChildNodeText(nodeItem, "ro_number"), fontSize, "T1", line2Width - 9));
                }
            }

            foreach (System.Xml.XmlNode nodeItem in nodeList)
            {
                // These are the indexes of the two parts that share a block row. Part 3 gives 2
                // and 3, and part 4 gives 2 and 3 as well. The larger line count of the pair is
                // then used on both sides.
                int otherRowIndex = (partsAdded % 2 == 1) ? (partsAdded - 1) : (partsAdded - 2);
                int currentRowIndex = (partsAdded % 2 == 1) ? (partsAdded) : (partsAdded - 1);
                int prt_wo_route_max = 0;
                int prt_wo_max = 0;

                // For the last part, only its own lines count. This matters for an odd last part:
                // its partner index p would be past the end of the arrays.
                if (partsAdded == nodeList.Count)
                {
                    // WO gets 2 lines if any text wrapped and 1 otherwise, so at most two WO lines
                    // are ever drawn.
                    prt_wo_max = (strPrtWO[partsAdded - 1].Length > 1) ? 2 : 1;
                }
                else
                {
                    prt_wo_max = Math.Max(strPrtWO[otherRowIndex].Length, strPrtWO[currentRowIndex].Length) > 1 ? 2 : 1;
                }

                if (partsAdded == nodeList.Count)
                {
                    prt_wo_route_max = (strPrtROUTE[partsAdded - 1].Length > 1) ? 2 : 1;
                }
                else
                {
                    prt_wo_route_max = Math.Max(strPrtROUTE[otherRowIndex].Length, strPrtROUTE[currentRowIndex].Length) > 1 ? 2 : 1;
                }

                int comment_needs_max = 0;
                if (partsAdded == nodeList.Count)
                {
                    comment_needs_max = (strPrtComments[partsAdded - 1].Length > 1) ? 2 : 1;
                }
                else
                {
                    comment_needs_max = Math.Max(strPrtComments[otherRowIndex].Length, strPrtComments[currentRowIndex].Length) > 1 ? 2 : 1;
                }

                // Example: a 1-line comment with 2 WO and 2 router lines gives max(1, 2 + 2 - 1) =
                // 3 comment slots. The left column then grows as much as the right.
                int maxCommentNeeds = Math.Max(comment_needs_max, prt_wo_max + prt_wo_route_max - 1);

                // Example: a 2-line name with 3 comment slots gives (2 - 1) + (3 - 1) = 3 extra
                // rows beyond the standard ten.
                int extraRows = strPrtNames[partsAdded - 1].Length - 1 + (maxCommentNeeds - 1);

                // An empty pic_info gives just XmlJobFilePath, which AddImage receives as is.
                string strPicName = GetFileWithPathName(GetChildNodeText(nodeItem, "pic_info"));

                // Left half: the block row begins here, so this branch checks the page fit and
                // draws the cell table. The cursor is not moved until the right half is done.
                if ((partsAdded) % 2 == 1) //the first one, let's add the table first
                {
                    // A block that would pass the limit goes to a new page; for example,
                    // headYOfset 620 + 144 = 764 > 752.
                    if (headYOfset + blockHeight > pageHeight-pageBottom)
                    {
                        pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                        pageNum++;

                        yOffset = pageTop;
                        headYOfset = yOffset;
                    }

                    // The cell table is drawn at yOffset. The picture goes in the second cell at x
                    // + 175, with a 5-unit inset and a size of 70 x 70.
                    pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, Color.White, Color.Black, fontSize, 
                        new TableParams(4, blockHeight, line1Width, line2Width, line1Width, line2Width), 
                        "", Align.LeftAlign, "T3", rowList.ToArray());

                    //add the images first.
                    pdfGenerator.AddImage(pageNum, strPicName, xOffset + line1Width + 5, headYOfset + imageHeight + 5, imageWidth - 10, imageHeight - 10);
                    //add the left column

                    uint fontHeight = maxCharHeight;
                    // With 3 extra rows the line pitch shrinks to 144 / 13 = 11, so all lines
                    // still fit in the block.
                    if (extraRows > 0)
                    {
                        fontHeight = blockHeight / (uint)(10 + extraRows);
                    }

                    // Lines are placed at headYOfset + index x pitch, starting at index 1, so the
                    // first line sits one pitch below the block top.
                    int partRowIndex = 1;
                    foreach (string strPrtName in strPrtNames[partsAdded - 1])
                    {
                        // Part text uses fontSize - 2 = 5, smaller than the table text.
                        pdfGenerator.AddText(pageNum, xOffset + 3, (uint)(headYOfset + partRowIndex++ * (fontHeight)), 
                            Color.White, Color.Black, fontSize - 2, strPrtName, Align.LeftAlign, "T1");
                    }
                    // Eight fixed fields follow the name, one line each. The fallback is "", so
                    // missing children print the label alone.
                    pdfGenerator.AddText(pageNum, xOffset + 3, (uint)(headYOfset + partRowIndex++ * (fontHeight)), 
                        Color.White, Color.Black, fontSize - 2, GetString("PART SIZE: ", maxCharWidth) + GetChildNodeText(nodeItem, "size"), Align.LeftAlign, "T1");
                    pdfGenerator.AddText(pageNum, xOffset + 3, (uint)(headYOfset + partRowIndex++ * (fontHeight)), 
                        Color.White, Color.Black, fontSize - 2, GetString("PART AREA: ", maxCharWidth) + GetChildNodeText(nodeItem, "prt_area"), Align.LeftAlign, "T1");
                    pdfGenerator.AddText(pageNum, xOffset + 3, (uint)(headYOfset + partRowIndex++ * (fontHeight)), 
                        Color.White, Color.Black, fontSize - 2, GetString("CUSTOMER: ", maxCharWidth) + GetChildNodeText(nodeItem, "customer"), Align.LeftAlign, "T1");
                    pdfGenerator.AddText(pageNum, xOffset + 3, (uint)(headYOfset + partRowIndex++ * (fontHeight)), 
                        Color.White, Color.Black, fontSize - 2, GetString("QUANTITY: ", maxCharWidth) + GetChildNodeText(nodeItem, "quantity"), Align.LeftAlign, "T1");
                    pdfGenerator.AddText(pageNum, xOffset + 3, (uint)(headYOfset + partRowIndex++ * (fontHeight)), 
                        Color.White, Color.Black, fontSize - 2, GetString("ESTIMATED PART RUN TIME: ", maxCharWidth) + GetChildNodeText(nodeItem, "prt_est_time"), Align.LeftAlign, "T1");
                    pdfGenerator.AddText(pageNum, xOffset + 3, (uint)(headYOfset + partRowIndex++ * (fontHeight)), 
                        Color.White, Color.Black, fontSize - 2, GetString("REVISION: ", maxCharWidth) + GetChildNodeText(nodeItem, "prt_revision"), Align.LeftAlign, "T1");
                    pdfGenerator.AddText(pageNum, xOffset + 3, (uint)(headYOfset + partRowIndex++ * (fontHeight)), 
                        Color.White, Color.Black, fontSize - 2, GetString("MATERIAL: ", maxCharWidth) + GetChildNodeText(nodeItem, "material"), Align.LeftAlign, "T1");
                    pdfGenerator.AddText(pageNum, xOffset + 3, (uint)(headYOfset + partRowIndex++ * (fontHeight)), 
                        Color.White, Color.Black, fontSize - 2, GetString("DUE DATE: ", maxCharWidth) + GetChildNodeText(nodeItem, "due_date"), Align.LeftAlign, "T1");

                    // At most maxCommentNeeds comment lines are drawn; longer wrapped comments are
                    // cut off at that count.
                    foreach (string strPrtComment in strPrtComments[partsAdded - 1])
                    {
                        pdfGenerator.AddText(pageNum, xOffset + 3, (uint)(headYOfset + partRowIndex++ * (fontHeight) ), 
                            Color.White, Color.Black, fontSize - 2, strPrtComment, Align.LeftAlign, "T1");
                        if (--maxCommentNeeds <= 0)
                        {
                            break;
                        }
                    }

                    // If the comment has fewer lines than the slot count, blank lines fill the
                    // rest.
                    while (maxCommentNeeds-- > 0)
                    {
                        pdfGenerator.AddText(pageNum, xOffset + 3, (uint)(headYOfset + partRowIndex++ * (fontHeight)), 
                            Color.White, Color.Black, fontSize - 2, "", Align.LeftAlign, "T1");
                    }

                    //add the second column
                    partRowIndex = 9;
                    
                    foreach (string strPrtWOEx in strPrtWO[partsAdded - 1])
                    {
                        pdfGenerator.AddText(pageNum, xOffset + line1Width + 5, (uint)(headYOfset + partRowIndex++ * (fontHeight)), 
                            Color.White, Color.Black, fontSize - 2, strPrtWOEx, Align.LeftAlign, "T1");
                        if (--prt_wo_max <= 0)
                        {
                            break;
                        }
                    }
                    while (prt_wo_max-- > 0)
                    {
                        pdfGenerator.AddText(pageNum, xOffset + line1Width + 5, (uint)(headYOfset + partRowIndex++ * (fontHeight)), 
                            Color.White, Color.Black, fontSize - 2, String.Empty, Align.LeftAlign, "T1");
                    }
                    foreach (string strPrtRoute in strPrtROUTE[partsAdded - 1])
                    {
                        pdfGenerator.AddText(pageNum, xOffset + line1Width + 5, (uint)(headYOfset + partRowIndex++ * (fontHeight)), 
                            Color.White, Color.Black, fontSize - 2, strPrtRoute, Align.LeftAlign, "T1");
                        if (--prt_wo_route_max <= 0)
                        {
                            break;
                        }
                    }
                    while (prt_wo_route_max-- > 0)
                    {
                        pdfGenerator.AddText(pageNum, xOffset + line1Width + 5, (uint)(headYOfset + partRowIndex++ * (fontHeight)), 
                            Color.White, Color.Black, fontSize - 2, String.Empty, Align.LeftAlign, "T1");
                    }
                }
                else
                {
                    // Right half start: 40 + 3 + 170 + 80 = 293 with the default xOffset. Text and
                    // picture mirror the left-half layout from there.
                    uint char2Offset = xOffset + 3 + line1Width + line2Width;

                    // The picture sits at 293 + 170 + 5 = 468, matching its cell in the table the
                    // left-half part drew.
                    pdfGenerator.AddImage(pageNum, strPicName, char2Offset + line1Width + 5, headYOfset + imageHeight + 5, imageWidth - 10, imageHeight - 10);
                    //add the left column

                    uint fontHeight = maxCharHeight;
                    // Pitch is computed from this part's own extra rows, so the two halves may use
                    // different line pitches.
                    if (extraRows > 0)
                    {
                        fontHeight = blockHeight / (uint)(10 + extraRows);
                    }

                    int partRowIndex = 1;
                    foreach (string strPrtName in strPrtNames[partsAdded - 1])
                    {
                        pdfGenerator.AddText(pageNum, char2Offset, (uint)(headYOfset + partRowIndex++ * (fontHeight)), 
                            Color.White, Color.Black, fontSize - 2, strPrtName, Align.LeftAlign, "T1");
                    }
                    pdfGenerator.AddText(pageNum, char2Offset, (uint)(headYOfset + partRowIndex++ * (fontHeight)), 
                        Color.White, Color.Black, fontSize - 2, GetString("PART SIZE: ", maxCharWidth) + GetChildNodeText(nodeItem, "size"), Align.LeftAlign, "T1");
                    pdfGenerator.AddText(pageNum, char2Offset, (uint)(headYOfset + partRowIndex++ * (fontHeight)),
                        Color.White, Color.Black, fontSize - 2, GetString("PART AREA: ", maxCharWidth) + GetChildNodeText(nodeItem, "prt_area"), Align.LeftAlign, "T1");
                    pdfGenerator.AddText(pageNum, char2Offset, (uint)(headYOfset + partRowIndex++ * (fontHeight)),
                        Color.White, Color.Black, fontSize - 2, GetString("CUSTOMER: ", maxCharWidth) + GetChildNodeText(nodeItem, "customer"), Align.LeftAlign, "T1");
                    pdfGenerator.AddText(pageNum, char2Offset, (uint)(headYOfset + partRowIndex++ * (fontHeight)), 
                        Color.White, Color.Black, fontSize - 2, GetString("QUANTITY: ", maxCharWidth) + GetChildNodeText(nodeItem, "quantity"), Align.LeftAlign, "T1");
                    pdfGenerator.AddText(pageNum, char2Offset, (uint)(headYOfset + partRowIndex++ * (fontHeight)), 
                        Color.White, Color.Black, fontSize - 2, GetString("ESTIMATED PART RUN TIME: ", maxCharWidth) + GetChildNodeText(nodeItem, "prt_est_time"), Align.LeftAlign, "T1");
                    pdfGenerator.AddText(pageNum, char2Offset, (uint)(headYOfset + partRowIndex++ * (fontHeight)), 
                        Color.White, Color.Black, fontSize - 2, GetString("REVISION: ", maxCharWidth) + GetChildNodeText(nodeItem, "prt_revision"), Align.LeftAlign, "T1");
                    pdfGenerator.AddText(pageNum, char2Offset, (uint)(headYOfset + partRowIndex++ * (fontHeight)), 
                        Color.White, Color.Black, fontSize - 2, GetString("MATERIAL: ", maxCharWidth) + GetChildNodeText(nodeItem, "material"), Align.LeftAlign, "T1");
                    pdfGenerator.AddText(pageNum, char2Offset, (uint)(headYOfset + partRowIndex++ * (fontHeight)), 
                        Color.White, Color.Black, fontSize - 2, GetString("DUE DATE: ", maxCharWidth) + GetChildNodeText(nodeItem, "due_date"), Align.LeftAlign, "T1");

                    foreach (string strPrtComment in strPrtComments[partsAdded - 1])
                    {
                        pdfGenerator.AddText(pageNum, char2Offset, (uint)(headYOfset + partRowIndex++ * (fontHeight) ),
                            Color.White, Color.Black, fontSize - 2, strPrtComment, Align.LeftAlign, "T1");
                        if (--maxCommentNeeds <= 0)
                        {
                            break;
                        }
                    }
                    while (maxCommentNeeds-- > 0)
                    {
                        pdfGenerator.AddText(pageNum, char2Offset, (uint)(headYOfset + partRowIndex++ * (fontHeight)), 
                            Color.White, Color.Black, fontSize - 2, "", Align.LeftAlign, "T1");
                    }

                    //add the second column
                    partRowIndex = 9;

                    foreach (string strPrtWOEx in strPrtWO[partsAdded - 1])
                    {
                        pdfGenerator.AddText(pageNum, char2Offset + 5 + line1Width, (uint)(headYOfset + partRowIndex++ * (fontHeight)), 
                            Color.White, Color.Black, fontSize - 2, strPrtWOEx, Align.LeftAlign, "T1");
                        if (--prt_wo_max <= 0)
                        {
                            break;
                        }
                    }
                    while (prt_wo_max-- > 0)
                    {
                        pdfGenerator.AddText(pageNum, char2Offset + 5 + line1Width, (uint)(headYOfset + partRowIndex++ * (fontHeight)), 
                            Color.White, Color.Black, fontSize - 2, String.Empty, Align.LeftAlign, "T1");
                    }
                    foreach (string strPrtRoute in strPrtROUTE[partsAdded - 1])
                    {
                        pdfGenerator.AddText(pageNum, char2Offset + 5 + line1Width, (uint)(headYOfset + partRowIndex++ * (fontHeight)), 
                            Color.White, Color.Black, fontSize - 2, strPrtRoute, Align.LeftAlign, "T1");
                        if (--prt_wo_route_max <= 0)
                        {
                            break;
                        }
                    }
                    while (prt_wo_route_max-- > 0)
                    {
                        pdfGenerator.AddText(pageNum, char2Offset + 5 + line1Width, (uint)(headYOfset + partRowIndex++ * (fontHeight)), 
                            Color.White, Color.Black, fontSize - 2, String.Empty, Align.LeftAlign, "T1");
                    }

                    // After the right half the block row is complete, so both cursors move down
                    // 144.
                    headYOfset += blockHeight;
                    yOffset += blockHeight;
                }

                partsAdded++;
            }
            //check the last row.
            if (nodeList.Count % 2 == 1)
            {
                // An odd count leaves the last row holding only a left-half part. The cursor moves
                // down the block here because no right half did it.
                headYOfset += blockHeight;
                yOffset += blockHeight;
            }

            // The list holds only the cell template, so it is simply cleared.
            rowList.Clear();
            return true;
        }

        /// <summary>
        /// Moves the cursor by delta and adds a page when the result passes the bottom limit. After
        /// a break, y is pageTop, not pageTop + delta. With justCheck, a move that fits is undone,
        /// so the call only tests fit. Example: y 700 with delta 60 and justCheck breaks to y 40; y
        /// 700 with delta 20 and justCheck stays at 700.
        /// </summary>
        private void IncreaseYOffset(ref uint yOffset, ref int pageNum, uint delta, bool justCheck)
        {
            yOffset += delta;
            if (yOffset > pageHeight - pageBottom)
            {
                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                pageNum++;

                yOffset = pageTop;
            }
            else
            {
                if (justCheck)
                {
                    yOffset -= delta;
                }
            }
        }

        /// <summary>
        /// Writes a stacking layout title, then schedule, program and machine names, each with an
        /// optional barcode image, then the stacking pictures. With reportType 1 the data comes
        /// from the root's stk_sht_info and stk_shtspic children. With reportType 2 it comes from
        /// the sheet node. Nothing is drawn unless stk_layout_name is present.
        /// </summary>
        private bool MakeSheetStackInformation(System.Xml.XmlNode nodeIt, int reportType, ref int pageNum, ref uint yOffset, ref uint xOffset)
        {
            if (nodeIt == null)
            {
                return false;
            }
            System.Xml.XmlNode rootNode = nodeIt;
            if (reportType == 1)
            {
                rootNode = nodeIt.SelectSingleNode("stk_sht_info");
                if (rootNode == null)
                {
                    return false;
                }
            }
            System.Xml.XmlNode stk_name = rootNode.SelectSingleNode("stk_layout_name");
            if (stk_name == null)
            {
                return false;
            }

            string title = "STACKING LAYOUT REPORT";
            // Per-sheet reports add the sheet id to the title when there is one, for example
            // "STACKING LAYOUT REPORT: SHEET 3".
            if (reportType != 1)
            {
                System.Xml.XmlNode sht_id = nodeIt.SelectSingleNode("sht_id");
                if (sht_id != null)
                {
                    title += ": SHEET " + sht_id.InnerText;
                }
            }

            //add barcode for stk_layout_name
            string schedule_fn = GetChildNodeText(rootNode, "stk_sht_BarCode");
            // w and h are reused for all three barcodes. When an image fails to load, they keep
            // the previous barcode's values, and those values feed the next fit test.
            uint w = 0;
            uint h = 0;
            // An empty name or a file that cannot be loaded returns false without drawing.
            bool hasImage = GetImagePixelSize(schedule_fn, ref w, ref h);
            if (hasImage)
            {
                // Width and height are clamped separately, to 288 (72 x 4, four inches) and 20.
                // The aspect ratio is not kept.
                if (w > 72 * 4) w = 72 * 4;
                if (h > 20) h = 20;
            }

            // The fit test covers the title, name line and barcode as one block: 60 + 7 + 20 + 10
            // = 97 units for a 20-high barcode. The real moves follow.
            IncreaseYOffset(ref yOffset, ref pageNum, 60 + fontSize + h + 10, true);
            IncreaseYOffset(ref yOffset, ref pageNum, 20, false);
            pdfGenerator.AddText(pageNum, pageWidth / 2, yOffset, Color.White, Color.Black, 10, title, Align.CenterAlign, "T3");

            // The name line goes 30 below the title, in size fontSize - 2 = 5.
            IncreaseYOffset(ref yOffset, ref pageNum, 30, false);
            pdfGenerator.AddText(pageNum, xOffset, yOffset, Color.White, Color.White, fontSize - 2, "SCHEDULE NAME: " + GetChildNodeText(rootNode, "stk_layout_name"), Align.LeftAlign, "T1");
            if (hasImage)
            {
                // The cursor moves by the image height first, and the image is then placed at the
                // new y.
                IncreaseYOffset(ref yOffset, ref pageNum, h, false);
                pdfGenerator.AddImage(pageNum, schedule_fn, xOffset, yOffset, w, h);
            }

            //add sheet layout name
            string program_fn = GetChildNodeText(rootNode, "stk_pro_BarCode");
            hasImage = GetImagePixelSize(program_fn, ref w, ref h);
            if (hasImage)
            {
                if (w > 72 * 4) w = 72 * 4;
                if (h > 20) h = 20;
            }

            // Tests the name line plus barcode together, fontSize + h + 10, before moving fontSize
            // + 10 for the text.
            IncreaseYOffset(ref yOffset, ref pageNum, fontSize + h + 10, true);
            IncreaseYOffset(ref yOffset, ref pageNum, fontSize + 10, false);
            pdfGenerator.AddText(pageNum, xOffset, yOffset, Color.White, Color.White, fontSize - 2, "PROGRAM NAME: " + GetChildNodeText(rootNode, "stk_pro_name"), Align.LeftAlign, "T1");
            if (hasImage)
            {
                IncreaseYOffset(ref yOffset, ref pageNum, h, false);
                pdfGenerator.AddImage(pageNum, program_fn, xOffset, yOffset, w, h);
            }

            //add machine name
            string machine_fn = GetChildNodeText(rootNode, "stk_mac_BarCode");
            hasImage = GetImagePixelSize(machine_fn, ref w, ref h);
            // Unlike the two clamps above, the machine barcode keeps its aspect ratio. Example:
            // 300 x 40 becomes 150 x 20.
            if (h > 20)
            {
                w = (uint)((20f / h) * w);
                h = 20;
            }

            IncreaseYOffset(ref yOffset, ref pageNum, fontSize + h + 10, true);
            IncreaseYOffset(ref yOffset, ref pageNum, fontSize + 10, false);
            pdfGenerator.AddText(pageNum, xOffset, yOffset, Color.White, Color.White, fontSize - 2, "MACHINE NAME: " + GetChildNodeText(rootNode, "stk_mac_name"), Align.LeftAlign, "T1");
            if (hasImage)
            {
                IncreaseYOffset(ref yOffset, ref pageNum, h, false);
                pdfGenerator.AddImage(pageNum, machine_fn, xOffset, yOffset, w, h);
            }

            // Report type 1 keeps its pictures under stk_shtspic. Otherwise they are stkpic
            // children of the sheet itself.
            System.Xml.XmlNode rootNode2 = nodeIt;
            if (reportType == 1)
            {
                rootNode2 = nodeIt.SelectSingleNode("stk_shtspic");
            }

            // A type 1 report without stk_shtspic ends the section here, after the name lines.
            if (rootNode2 == null)
            {
                return true;
            }
            System.Xml.XmlNodeList items = rootNode2.SelectNodes("stkpic");
            foreach (System.Xml.XmlNode xmlNode in items)
            {
                string tmpTitleEx = null;
                // The optional table attribute becomes a caption, "Table " plus its value, centred
                // above the picture.
                System.Xml.XmlAttribute atrItem = xmlNode.Attributes["table"];
                if (atrItem != null)
                    tmpTitleEx = atrItem.Value;

                string pic_fn = xmlNode.InnerText;
                // Gives the size in points (72 per inch) from pixel count and resolution. A file
                // that cannot be loaded leaves w and h from the previous picture.
                hasImage = GetImagePrintSize(pic_fn, ref w, ref h);
                // Pictures wider than the page are scaled to its width with the same ratio.
                // Example: 800 x 400 becomes 612 x 306.
                if (w > pageWidth)
                {
                    h = (uint)(((Single)pageWidth / w) * h);
                    w = pageWidth;
                }
                
                // Caption, picture and 10 units of gap are tested as one block, so a caption is
                // not left at a page bottom without its picture.
                IncreaseYOffset(ref yOffset, ref pageNum, ((tmpTitleEx == null) ? 0 : fontSize) + h + 10, true);
                if (tmpTitleEx != null)
                {
                    IncreaseYOffset(ref yOffset, ref pageNum, fontSize + 10, false);
                    pdfGenerator.AddText(pageNum, pageWidth / 2, yOffset, Color.White, Color.Black, fontSize, "Table " + tmpTitleEx, Align.CenterAlign, "T1");
                }
                
                if (hasImage)
                {
                    IncreaseYOffset(ref yOffset, ref pageNum, h, false);
                    // Centred horizontally: a 400-wide picture starts at (612 - 400) / 2 = 106.
                    pdfGenerator.AddImage(pageNum, pic_fn, (pageWidth - w) / 2, yOffset, w, h);
                }
            }
            return true;
        }

        /// <summary>
        /// Writes a six-column stacked parts table: first a header row with the title, then data
        /// rows of fixed height 25, numbered 1, 2, 3... Rows that pass the bottom limit are written
        /// as one table per page, and numbering continues across pages. It returns false without
        /// output when there are no stk_prt_info children.
        /// </summary>
        private bool MakePartsStackInformation(System.Xml.XmlNode nodeIt, ref int pageNum, ref uint yOffset, ref uint xOffset)
        {
            if (nodeIt == null)
            {
                return false;
            }

            System.Xml.XmlNodeList parts = nodeIt.SelectNodes("stk_prt_info");
            if (parts.Count == 0)
            {
                return false;
            }

            List<TextTableRow> rowList = new List<TextTableRow>();

            // 20 units of space, with a page break when that space already passes the bottom
            // limit.
            yOffset += 20;
            if (yOffset > pageHeight - pageBottom)
            {
                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                pageNum++;
                yOffset = pageTop;
            }

            Align[] columnaligns = { Align.CenterAlign, Align.CenterAlign, Align.CenterAlign, Align.CenterAlign, Align.CenterAlign,
                                      Align.CenterAlign };

            uint headYOfset = yOffset;

            //add the title first
            uint fontHeight = 25;
            headYOfset = yOffset;
            // The header row needs 12 units. If it does not fit, it goes to the top of a new page.
            if (headYOfset + fontSize + fontInCellOffset > pageHeight - pageBottom)
            {
                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                pageNum++;
                yOffset = pageTop;
                headYOfset = yOffset;
            }

            rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "NO.", "Part Name", "Part Comment", "Unfold Size", "Table ID", "Quantity/Total" }));
            // The header row is written at once with row height 12. Its title appears only here,
            // never on continuation pages.
            pdfGenerator.AddTextTable(pageNum, xOffset, headYOfset, Color.White, Color.Black, fontSize, new TableParams(6, fontSize + fontInCellOffset, 20, 100, 120, 80, 60, 50), "PART INFORMATION", Align.LeftAlign, "T3", rowList.ToArray());
            rowList.Clear();

            // Data starts one header row below. If that already passes the limit, data begins on a
            // new page with no header.
            headYOfset += (fontSize + fontInCellOffset);
            if (headYOfset > pageHeight - pageBottom)
            {
                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                pageNum++;
                yOffset = pageTop;
                headYOfset = yOffset;
            }

            // Top of the data table on the current page. Each page's rows are written with one
            // AddTextTable call at this y.
            uint tableHeadYOffset = headYOfset;

            // Name and comment columns use default alignment; the other four are centred.
            Align[] columnaligns2 = { Align.CenterAlign, default(Align), default(Align), Align.CenterAlign, Align.CenterAlign, Align.CenterAlign };
            TableParams tableParams = new TableParams(6, fontHeight, 20, 100, 120, 80, 60, 50);
            // The running number printed in the first column. It is not reset on page breaks.
            int rowsInOneTable = 1;

            foreach (System.Xml.XmlNode nodeItem in parts)
            {
                // Each row is counted before it is added. Example: headYOfset 740 + 25 = 765 > 752
                // writes the pending rows and starts a new page.
                headYOfset += fontHeight;
                if (headYOfset > pageHeight - pageBottom)
                {
                    //Add the table to document first
                    if (rowList.Count > 0)
                    {
                        pdfGenerator.AddTextTable(pageNum, xOffset, tableHeadYOffset, Color.White, Color.Black, fontSize, tableParams, "", Align.LeftAlign, "T1", rowList.ToArray());
                        rowList.Clear();
                    }

                    pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                    pageNum++;

                    yOffset = pageTop;
                    // The new page starts at pageTop + 25, because the row that caused the break
                    // is placed first on the new page.
                    headYOfset = yOffset + fontHeight;
                    tableHeadYOffset = yOffset;
                }

                rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns2, new String[] {
                    rowsInOneTable.ToString(), 
                    GetChildNodeText(nodeItem, "prt_name"), 
                    GetChildNodeText(nodeItem, "prt_comment"), 
                    GetChildNodeText(nodeItem, "prt_size"), 
                    GetChildNodeText(nodeItem, "prt_layoutBasePt"), 
                    GetChildNodeText(nodeItem, "prt_quantityTotal") }));

                rowsInOneTable++;
            }

            // Writes the last page's rows, if any.
            if (rowList.Count > 0)
            {
                pdfGenerator.AddTextTable(pageNum, xOffset, tableHeadYOffset, Color.White, Color.Black, fontSize, tableParams, "", Align.LeftAlign, "T1", rowList.ToArray());
            }

            // The cursor ends at the bottom of the last row written.
            yOffset = headYOfset;
            rowList.Clear();

            return true;
        }

        /// <summary>
        /// Same paging scheme as MakePartsStackInformation, for stk_pallet_info rows with six
        /// pallet fields. The first column prints pallet_num from the XML rather than a counter.
        /// With no pallet entries it returns false and draws nothing.
        /// </summary>
        private bool MakePalletsStackInformation(System.Xml.XmlNode nodeIt, ref int pageNum, ref uint yOffset, ref uint xOffset)
        {
            if (nodeIt == null)
            {
                return false;
            }

            System.Xml.XmlNodeList parts = nodeIt.SelectNodes("stk_pallet_info");
            if (parts.Count == 0)
            {
                return false;
            }

            List<TextTableRow> rowList = new List<TextTableRow>();

            yOffset += 20;
            if (yOffset > pageHeight - pageBottom)
            {
                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                pageNum++;
                yOffset = pageTop;
            }

            Align[] columnaligns = { Align.CenterAlign, Align.CenterAlign, Align.CenterAlign, Align.CenterAlign, Align.CenterAlign, Align.CenterAlign };

            uint headYOfset = yOffset;

            //add haed
            uint descHeight = 25;
            headYOfset = yOffset;
            // The header row moves to a new page when its 12 units would pass the bottom limit.
            if (headYOfset + fontSize + fontInCellOffset > pageHeight - pageBottom)
            {
                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                pageNum++;
                yOffset = pageTop;
                headYOfset = yOffset;
            }
            rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "NO.", "Pallet Name", "Size", "Location", "Material", "Table ID" }));
            pdfGenerator.AddTextTable(pageNum, xOffset, headYOfset, Color.White, Color.Black, fontSize, new TableParams(6, fontSize + fontInCellOffset, 20, 100, 120, 80, 60, 50), "PALLET INFORMATION", Align.LeftAlign, "T3", rowList.ToArray());
            rowList.Clear();

            headYOfset += (fontSize + fontInCellOffset);
            if (headYOfset > pageHeight - pageBottom)
            {
                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                pageNum++;
                yOffset = pageTop;
                headYOfset = yOffset;
            }

            uint tableHeadYOffset = headYOfset;

            Align[] columnaligns2 = { Align.CenterAlign, default(Align), default(Align), Align.CenterAlign, Align.CenterAlign, Align.CenterAlign };
            // Data rows have a fixed height of 25. Pallet fields that wrap in the library are not
            // counted in the cursor.
            TableParams tableParams = new TableParams(6, descHeight, 20, 100, 120, 80, 60, 50);
            foreach (System.Xml.XmlNode nodeItem in parts)
            {
                // The projection grows by 25 per pallet, and a page break writes the pending rows
                // first, as in the parts table.
                headYOfset += descHeight;
                if (headYOfset > pageHeight - pageBottom)
                {
                    //Add the table to document first
                    if (rowList.Count > 0)
                    {
                        pdfGenerator.AddTextTable(pageNum, xOffset, tableHeadYOffset, Color.White, Color.Black, fontSize, tableParams, "", Align.LeftAlign, "T1", rowList.ToArray());
                        rowList.Clear();
                    }

                    pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                    pageNum++;

                    yOffset = pageTop;
                    // The pallet that caused the break is counted as the first row on the new
                    // page.
                    headYOfset = yOffset + descHeight;
                    tableHeadYOffset = yOffset;
                }

                rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns2, new String[] {
                    GetChildNodeText(nodeItem, "pallet_num"), 
                    GetChildNodeText(nodeItem, "pallet_name"), 
                    GetChildNodeText(nodeItem, "pallet_size"), 
                    GetChildNodeText(nodeItem, "pallet_location"),  
                    GetChildNodeText(nodeItem, "pallet_material"),
                    GetChildNodeText(nodeItem, "pallet_tableId") }));
            }

            if (rowList.Count > 0)
            {
                pdfGenerator.AddTextTable(pageNum, xOffset, tableHeadYOffset, Color.White, Color.Black, fontSize, tableParams, "", Align.LeftAlign, "T1", rowList.ToArray());
            }
            // The cursor ends below the last pallet row.
            yOffset = headYOfset;

            rowList.Clear();

            return true;
        }

        /// <summary>
        /// Draws the sheet picture at x 15 in its pixel size, scaled to page limits. It moves to a
        /// new page when the picture does not fit. The pic child must exist, or reading its text
        /// throws.
        /// </summary>
        private bool MakeSheetPicture1(System.Xml.XmlNode nodeIt, ref int pageNum, ref uint yOffset, ref uint xOffset)
        {
            if (nodeIt == null)
            {
                return false;
            }

            System.Xml.XmlNode imageFileName = nodeIt.SelectSingleNode("./pic");
            string sImageFileName = GetFileWithPathName(imageFileName.InnerText);

            // A missing file skips the picture silently; the method still returns true.
            if (System.IO.File.Exists(sImageFileName))
            {
                // The bitmap is opened only to read its pixel size, and is disposed right after.
                Bitmap bmp = new Bitmap(sImageFileName);
                uint imageWidth = (uint)bmp.Width;
                uint imageHeight = (uint)bmp.Height;
                bmp.Dispose();

                // Example for a 1000 x 800 picture: the width is capped at 612 x 0.9 = 550.8,
                // giving 550 x 440.
                if (imageWidth > pageWidth)
                {
                    imageHeight = (uint)Math.Min(imageHeight, imageHeight * ((pageWidth * 0.9) / imageWidth));
                    imageWidth = (uint)Math.Min(imageWidth, pageWidth * 0.9);
                }
                // A height over 306 (pageWidth x 0.5) is then capped at 396 (0.5 x pageHeight),
                // scaling the width too: 550 x 440 becomes 495 x 396.
                if (imageHeight > pageWidth * 0.5)
                {
                    imageWidth = (uint)Math.Min(imageWidth, imageWidth * ((0.5 * pageHeight) / imageHeight));
                    imageHeight = (uint)Math.Min(imageHeight, 0.5 * pageHeight);
                }
                //15 is the left margin
                yOffset += (imageHeight + 20);
                // The cursor already includes the picture height plus 20. On overflow the picture
                // goes to a new page with y = pageTop + height, so the picture is placed at that
                // y.
                if (yOffset > pageHeight-pageBottom)
                {
                    pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                    pageNum++;
                    yOffset = pageTop + imageHeight;

                    pdfGenerator.AddImage(pageNum, sImageFileName, 15, yOffset, imageWidth, imageHeight);
                }
                else
                {
                    pdfGenerator.AddImage(pageNum, sImageFileName, 15, yOffset, imageWidth, imageHeight);
                }
            }
            return true;
        }

        /// <summary>
        /// Draws the "-90.jpg" variant of the sheet picture, always on a new page, with the sheet
        /// title as a caption. The variant name drops the last four characters of pic and adds
        /// "-90.jpg", so "sheet1.png" becomes "sheet1-90.jpg".
        /// </summary>
        private bool MakeSheetPicture2(System.Xml.XmlNode nodeIt, string strTableTitle, ref int pageNum, ref uint yOffset, ref uint xOffset)
        {
            if (nodeIt == null)
            {
                return false;
            }

            System.Xml.XmlNode imageFileName = nodeIt.SelectSingleNode("./pic");
            string strFileName = imageFileName.InnerText;
            int strLen = strFileName.Length;
            String sNewfileName = strFileName.Substring(0, strLen - 4);
            sNewfileName += "-90.jpg";

            string sImageFileName = GetFileWithPathName(sNewfileName);
            if (System.IO.File.Exists(sImageFileName))
            {
                Bitmap bmp = new Bitmap(sImageFileName);
                uint imageWidth = (uint)bmp.Width;
                uint imageHeight = (uint)bmp.Height;
                bmp.Dispose();

                // The width is limited as in MakeSheetPicture1. Here a height over 550.8
                // (pageWidth x 0.9) is capped at 712 (0.9 x pageHeight), with the width scaled by
                // the same ratio.
                if (imageWidth > pageWidth)
                {
                    imageHeight = (uint)Math.Min(imageHeight, imageHeight * ((pageWidth * 0.9) / imageWidth));
                    imageWidth = (uint)Math.Min(imageWidth, pageWidth * 0.9);
                }
                if (imageHeight > pageWidth * 0.9)
                {
                    imageWidth = (uint)Math.Min(imageWidth, imageWidth * ((0.9 * pageHeight) / imageHeight));
                    imageHeight = (uint)Math.Min(imageHeight, 0.9 * pageHeight);
                }

                // Always starts a new page. The cursor is left at pageTop plus the picture height.
                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                pageNum++;
                yOffset = pageTop + imageHeight;
                // The caption is drawn at y 40, right-aligned against x = 306.
                pdfGenerator.AddText(pageNum, pageWidth / 2, 40, Color.White, Color.Black, 8, strTableTitle, Align.RightAlign, "T3");
                pdfGenerator.AddImage(pageNum, sImageFileName, 15, yOffset, imageWidth, imageHeight);
            }
            return true;
        }
        /// <summary>
        /// Chooses between the two sheet picture layouts. The picture must exist under the path
        /// exactly as written in the XML, or nothing is drawn and false is returned. If the
        /// "-90.jpg" variant, resolved through GetFileWithPathName, exists, the full-page variant
        /// is used; otherwise the picture is drawn inline.
        /// </summary>
        private bool MakeSheetPicture(System.Xml.XmlNode nodeIt, string strTableTitle, ref int pageNum, ref uint yOffset, ref uint xOffset)
        {
            if (nodeIt == null)
            {
                return false;
            }

            System.Xml.XmlNode imageFileName = nodeIt.SelectSingleNode("./pic");

            string sImageFileName = imageFileName.InnerText;
            if (!System.IO.File.Exists(sImageFileName))
            {
                return false;
            }

            int strLen = sImageFileName.Length;
            // Example: "C:\jobs\s1.png" gives "C:\jobs\s1-90.jpg". The name is assumed to end in a
            // four-character extension such as ".png".
            string sNewfileName = sImageFileName.Substring(0, strLen - 4);
            sNewfileName += "-90.jpg";
            sNewfileName = GetFileWithPathName(sNewfileName);

            if (System.IO.File.Exists(sNewfileName))
            {
                MakeSheetPicture2(nodeIt, strTableTitle, ref pageNum, ref yOffset, ref xOffset);
            }
            else
            {
                MakeSheetPicture1(nodeIt, ref pageNum, ref yOffset, ref xOffset);
            }
            return true;
        }

        /// <summary>
        /// Writes a six-column tools table with a header row, with column widths 40, 100, 120, 80,
        /// 40, 120. Row height is estimated from the wrapped length of tool_type and tool_size.
        /// Tools that pass the bottom limit trigger a write of the pending rows and a new page. The
        /// section is skipped when there are no tool_info entries.
        /// </summary>
        private bool MakeToolInfo(System.Xml.XmlNode nodeIt, ref int pageNum, ref uint yOffset, ref uint xOffset)
        {
            if (nodeIt == null)
            {
                return false;
            }
            List<TextTableRow> rowList = new List<TextTableRow>();

            System.Xml.XmlNodeList tools = nodeIt.SelectNodes("./tools/tool_info");
            if (tools != null && tools.Count > 0)
            {
                // 20 units of space before the table, with a page break when that space already
                // passes the bottom limit.
                yOffset += 20;
                if (yOffset > pageHeight-pageBottom)
                {
                    pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                    pageNum++;
                    yOffset = pageTop;
                }

                // Six default Align values; no column gets an explicit alignment.
                Align[] columnaligns = new Align[6];
                rowList.Clear();

                uint headYOfset = yOffset;

                //First add the headers
                string strTableTitle = "TOOLS USED ON THE SHEET";
                // The header row is counted into the projection before its own fit test.
                headYOfset += (fontSize + fontInCellOffset);

                // If the header does not fit, it is placed at the top of a new page instead.
                if (headYOfset + (fontSize + fontInCellOffset) < pageHeight - pageBottom)
                {
                    rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "STATION", "TYPE", "ANGLE", "SIZE", "COUNT", "COMMENT" }));
                }
                else
                {
                    pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                    pageNum++;

                    rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "STATION", "TYPE", "ANGLE", "SIZE", "COUNT", "COMMENT" }));
                    yOffset = pageTop;
                    headYOfset = yOffset;
                }

                foreach (System.Xml.XmlNode nodeItem in tools)
                {
                    uint evalRows = 1;

                    string strToolType = GetChildNodeText(nodeItem, "tool_type", "");
                    // Line estimate: 24 characters per line for type and 19 for size. A
                    // 50-character type gives ceil(50 / 24) = 3 lines, or 36 units. When both
                    // fields are empty, the estimate is 0 and the row adds no height to the
                    // projection.
                    uint colNeeds = (uint)Math.Ceiling(strToolType.Length / (24.0));
                    string strToolSize = GetChildNodeText(nodeItem, "tool_size", "");
                    uint colNeeds2 = (uint)Math.Ceiling(strToolSize.Length / (19.0));
                    evalRows = Math.Max(colNeeds, colNeeds2);

                    headYOfset += evalRows * (fontSize + fontInCellOffset);

                    // A tool whose estimated bottom reaches the limit writes the queued rows on
                    // this page, starts a new page, and begins the continuation table with no
                    // title.
                    if (headYOfset < pageHeight - pageBottom)
                    {
                        rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new String[] { GetChildNodeText(nodeItem, "station", ""), GetChildNodeText(nodeItem, "tool_type", ""), GetChildNodeText(nodeItem, "tool_angle", ""), GetChildNodeText(nodeItem, "tool_size", ""), GetChildNodeText(nodeItem, "tool_count", ""), GetChildNodeText(nodeItem, "tool_comment", "") }));
                    }
                    else
                    {
                        pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, Color.White, Color.Black, fontSize, new TableParams(6, fontSize + fontInCellOffset, 40, 100, 120, 80, 40, 120), strTableTitle, Align.LeftAlign, "T3", rowList.ToArray());
                        pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                        pageNum++;

                        rowList.Clear();
                        rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new String[] { GetChildNodeText(nodeItem, "station", ""), GetChildNodeText(nodeItem, "tool_type", ""), GetChildNodeText(nodeItem, "tool_angle", ""), GetChildNodeText(nodeItem, "tool_size", ""), GetChildNodeText(nodeItem, "tool_count", ""), GetChildNodeText(nodeItem, "tool_comment", "") }));
                        strTableTitle = "";
                        yOffset = pageTop;
                        headYOfset = yOffset;
                    }
                }
                pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, Color.White, Color.Black, fontSize, new TableParams(6, fontSize + fontInCellOffset, 40, 100, 120, 80, 40, 120), strTableTitle, Align.LeftAlign, "T3", rowList.ToArray());
                // The cursor advances 12 per queued row, including the header row when it is still
                // on this page. Wrapped lines add nothing here.
                yOffset += (uint)((fontSize + fontInCellOffset) * rowList.Count);
                rowList.Clear();
            }
            return true;
        }

        /// <summary>
        /// Writes one block per child of shts: a centred title, then parameters, layout, parts,
        /// picture, optional per-sheet stack tables, and tools, in that order on a shared cursor.
        /// Every child node is treated as a sheet and must have sht_name.
        /// </summary>
        private bool MakeSheets(System.Xml.XmlNode nodeIt, ref int pageNum, ref uint yOffset, ref uint xOffset)
        {
            if (nodeIt == null)
            {
                return false;
            }

            int shtCount = 1;
            foreach (System.Xml.XmlNode sheet in nodeIt.ChildNodes)
            {
                yOffset += 20;
                // A sheet starts a new page when 20 units of space would pass the limit, or when
                // it is not the first sheet. A new page starts the title at pageTop + 20.
                if (yOffset > pageHeight-pageBottom || SeperatePageSheet == true && shtCount != 1)
                {
                    pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                    pageNum++;
                    yOffset = pageTop + 20;
                }

                // Example title: "SHEET 2 : S-A". The number counts sheets in document order, from
                // 1.
                string strSheetTitle = "SHEET " + shtCount.ToString() + " : " + sheet.SelectSingleNode("./sht_name").InnerText;
                pdfGenerator.AddText(pageNum, pageWidth / 2, yOffset, Color.White, Color.Black, 10, strSheetTitle, Align.CenterAlign, "T3");
                // Passing 2 makes MakeSheetParameters read per-sheet fields and skip the
                // next-operation block.
                MakeSheetParameters(sheet, ref pageNum, ref yOffset, ref xOffset, 2);
                MakeLayoutInformation(sheet, ref pageNum, ref yOffset, ref xOffset);
                MakePartsInformation(sheet, ref pageNum, ref yOffset, ref xOffset);
                MakeSheetPicture(sheet, strSheetTitle, ref pageNum, ref yOffset, ref xOffset);
                // Without a job-level stack summary, each sheet prints its own stacking layout,
                // pallets and stacked parts.
                if (hasStackSummary == false)
                {
                    MakeSheetStackInformation(sheet, 2, ref pageNum, ref yOffset, ref xOffset);
                    MakePalletsStackInformation(sheet, ref pageNum, ref yOffset, ref xOffset);
                    MakePartsStackInformation(sheet, ref pageNum, ref yOffset, ref xOffset);
                }
                MakeToolInfo(sheet, ref pageNum, ref yOffset, ref xOffset);
                shtCount++;
            }

            return true;
        }

        /// <summary>
        /// The job-wide tools table. It always starts on a new page and uses the totaltool_ field
        /// names, with the same row estimate and overflow handling as MakeToolInfo. Without
        /// totaltool_info entries, nothing is added, not even a page.
        /// </summary>
        private bool MakeTotalTools(System.Xml.XmlNode nodeIt, ref int pageNum, ref uint yOffset, ref uint xOffset)
        {
            if (nodeIt == null)
            {
                return false;
            }
            List<TextTableRow> rowList = new List<TextTableRow>();

            System.Xml.XmlNodeList tools = nodeIt.SelectNodes("./totaltool_info");
            if (tools != null && tools.Count > 0)
            {
                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                pageNum++;
                yOffset = pageTop;

                Align[] columnaligns = new Align[6];
                rowList.Clear();

                uint headYOfset = yOffset;

                //First add the headers
                string strTableTitle = "TOTAL USED TOOLS LIST";
                headYOfset += (fontSize + fontInCellOffset);

                // Since this section always starts at pageTop, this header test only fails for
                // very small page heights.
                if (headYOfset + (fontSize + fontInCellOffset) < pageHeight - pageBottom)
                {
                    rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "STATION", "TYPE", "ANGLE", "SIZE", "COUNT", "COMMENT" }));
                }
                else
                {
                    pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                    pageNum++;

                    rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "STATION", "TYPE", "ANGLE", "SIZE", "COUNT", "COMMENT" }));
                    yOffset = pageTop;
                    headYOfset = yOffset;
                }

                foreach (System.Xml.XmlNode nodeItem in tools)
                {
                    uint availRows = 1;

                    string strToolType = GetChildNodeText(nodeItem, "totaltool_type", "");
                    // The same 24 and 19 characters-per-line estimate as MakeToolInfo. An entry
                    // with an empty type and size counts as zero lines.
                    uint colNeeds = (uint)Math.Ceiling(strToolType.Length / (24.0));
                    string strToolSize = GetChildNodeText(nodeItem, "totaltool_size", "");
                    uint colNeeds2 = (uint)Math.Ceiling(strToolSize.Length / (19.0));
                    availRows = Math.Max(colNeeds, colNeeds2);

                    headYOfset += (availRows) * (fontSize + fontInCellOffset);

                    if (headYOfset <  pageHeight - pageBottom)
                    {
                        rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new String[] {GetChildNodeText(nodeItem, "totaltool_station", ""), GetChildNodeText(nodeItem, "totaltool_type", ""), GetChildNodeText(nodeItem, "totaltool_angle", ""), GetChildNodeText(nodeItem, "totaltool_size", ""), GetChildNodeText(nodeItem, "totaltool_count", ""), GetChildNodeText(nodeItem, "totaltool_comment", "") }));
                    }
                    else
                    {
                        pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, Color.White, Color.Black, fontSize, new TableParams(6, fontSize + fontInCellOffset, 40, 100, 120, 80, 40, 120), strTableTitle, Align.LeftAlign, "T3", rowList.ToArray());
                        pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                        pageNum++;

                        rowList.Clear();
                        rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new String[] {GetChildNodeText(nodeItem, "totaltool_station", ""), GetChildNodeText(nodeItem, "totaltool_type", ""), GetChildNodeText(nodeItem, "totaltool_angle", ""), GetChildNodeText(nodeItem, "totaltool_size", ""), GetChildNodeText(nodeItem, "totaltool_count", ""), GetChildNodeText(nodeItem, "totaltool_comment", "") }));
                        strTableTitle = "";
                        yOffset = pageTop;
                        headYOfset = yOffset;
                    }
                }
                pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, Color.White, Color.Black, fontSize, new TableParams(6, fontSize + fontInCellOffset, 40, 100, 120, 80, 40, 120), strTableTitle, Align.LeftAlign, "T3", rowList.ToArray());
                // Moves 12 per row queued on the last page, header included when present.
                yOffset += (uint)((fontSize + fontInCellOffset) * rowList.Count);
                rowList.Clear();
            }

            return true;
        }
        /// <summary>
        /// Draws every stkpic picture of the summary, centred and scaled to page width, without
        /// captions. Pictures that cannot be loaded are skipped. After a load failure, w and h keep
        /// the previous values, which are still used in the fit test.
        /// </summary>
        private bool MakeStackSummaryTableImages(System.Xml.XmlNode nodeIt, ref int pageNum, ref uint yOffset, ref uint xOffset)
        {
            if (nodeIt == null)
            {
                return false;
            }

            uint w = 0;
            uint h = 0;
            bool hasImage = false;

            //Add the pictures first
            System.Xml.XmlNodeList items = nodeIt.SelectNodes("stkpic");
            foreach (System.Xml.XmlNode xmlNode in items)
            {
                string pic_fn = xmlNode.InnerText;
                hasImage = GetImagePrintSize(pic_fn, ref w, ref h);
                if (w > pageWidth)
                {
                    h = (uint)(((Single)pageWidth / w) * h);
                    w = pageWidth;
                }

                // The picture and a 10-unit gap are tested together. The cursor then moves by the
                // height, and the picture is placed at the new y.
                IncreaseYOffset(ref yOffset, ref pageNum, h + 10, true);
                if (hasImage)
                {
                    IncreaseYOffset(ref yOffset, ref pageNum, h, false);
                    pdfGenerator.AddImage(pageNum, pic_fn, (pageWidth - w) / 2, yOffset, w, h);
                }
            }
            return true;
        }

        /// <summary>
        /// Pallet table for the stack summary, with the same paging as MakePalletsStackInformation
        /// but its own title. With no stk_pallet_info children it returns false and draws nothing.
        /// </summary>
        private bool MakeStackSummaryPalletTable(System.Xml.XmlNode nodeIt, ref int pageNum, ref uint yOffset, ref uint xOffset)
        {
            if (nodeIt == null)
            {
                return false;
            }

            System.Xml.XmlNodeList parts = nodeIt.SelectNodes("stk_pallet_info");
            if (parts.Count == 0)
            {
                return false;
            }

            List<TextTableRow> rowList = new List<TextTableRow>();

            yOffset += 20;
            if (yOffset > pageHeight - pageBottom)
            {
                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                pageNum++;
                yOffset = pageTop;
            }

            Align[] columnaligns = { Align.CenterAlign, Align.CenterAlign, Align.CenterAlign, Align.CenterAlign, Align.CenterAlign, Align.CenterAlign };

            uint headYOfset = yOffset;

            //add haed
            uint descHeight = 25;
            headYOfset = yOffset;
            if (headYOfset + fontSize + fontInCellOffset > pageHeight - pageBottom)
            {
                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                pageNum++;
                yOffset = pageTop;
                headYOfset = yOffset;
            }
            rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "NO.", "Pallet Name", "Size", "Location", "Material", "Table ID" }));
            pdfGenerator.AddTextTable(pageNum, xOffset, headYOfset, Color.White, Color.Black, fontSize, new TableParams(6, fontSize + fontInCellOffset, 20, 100, 120, 80, 60, 50), "PALLET/TABLE INFORMATION", Align.LeftAlign, "T3", rowList.ToArray());
            rowList.Clear();

            headYOfset += (fontSize + fontInCellOffset);
            if (headYOfset > pageHeight - pageBottom)
            {
                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                pageNum++;
                yOffset = pageTop;
                headYOfset = yOffset;
            }

            uint tableHeadYOffset = headYOfset;

            Align[] columnaligns2 = { Align.CenterAlign, default(Align), default(Align), Align.CenterAlign, Align.CenterAlign, Align.CenterAlign };
            TableParams tableParams = new TableParams(6, descHeight, 20, 100, 120, 80, 60, 50);
            foreach (System.Xml.XmlNode nodeItem in parts)
            {
                // Each pallet adds 25 to the projection. A page break writes the pending rows
                // first.
                headYOfset += descHeight;
                if (headYOfset > pageHeight - pageBottom)
                {
                    //Add the table to document first
                    if (rowList.Count > 0)
                    {
                        pdfGenerator.AddTextTable(pageNum, xOffset, tableHeadYOffset, Color.White, Color.Black, fontSize, tableParams, "", Align.LeftAlign, "T1", rowList.ToArray());
                        rowList.Clear();
                    }

                    pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                    pageNum++;

                    yOffset = pageTop;
                    headYOfset = yOffset + descHeight;
                    tableHeadYOffset = yOffset;
                }

                rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns2, new String[] {
                    GetChildNodeText(nodeItem, "pallet_num"), 
                    GetChildNodeText(nodeItem, "pallet_name"), 
                    GetChildNodeText(nodeItem, "pallet_size"), 
                    GetChildNodeText(nodeItem, "pallet_location"),  
                    GetChildNodeText(nodeItem, "pallet_material"),
                    GetChildNodeText(nodeItem, "pallet_tableId") }));
            }

            if (rowList.Count > 0)
            {
                pdfGenerator.AddTextTable(pageNum, xOffset, tableHeadYOffset, Color.White, Color.Black, fontSize, tableParams, "", Align.LeftAlign, "T1", rowList.ToArray());
            }
            // The cursor is left below the last pallet row, ready for the parts table.
            yOffset = headYOfset;

            rowList.Clear();

            return true;
        }

        /// <summary>
        /// Seven-column stacked parts table for the summary. Unlike the per-sheet version, each
        /// row's height is measured with a separate TextAndTables instance configured like the real
        /// table. Rows that wrap in that instance push the projection down by the extra line count
        /// times 25.
        /// </summary>
        private bool MakeStackSummaryPartTable(System.Xml.XmlNode nodeIt, ref int pageNum, ref uint yOffset, ref uint xOffset)
        {
            if (nodeIt == null)
            {
                return false;
            }

            System.Xml.XmlNodeList parts = nodeIt.SelectNodes("stk_prt_info");
            if (parts.Count == 0)
            {
                return false;
            }

            List<TextTableRow> rowList = new List<TextTableRow>();

            yOffset += 20;
            if (yOffset > pageHeight - pageBottom)
            {
                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                pageNum++;
                yOffset = pageTop;
            }

            // Seven centred alignments for the header row.
            Align[] columnaligns = { Align.CenterAlign, Align.CenterAlign, Align.CenterAlign, Align.CenterAlign, Align.CenterAlign, Align.CenterAlign, Align.CenterAlign };

            uint headYOfset = yOffset;

            //add the title first
            uint fontHeight = 25;
            headYOfset = yOffset;
            if (headYOfset + fontSize + fontInCellOffset > pageHeight - pageBottom)
            {
                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                pageNum++;
                yOffset = pageTop;
                headYOfset = yOffset;
            }

            rowList.Add(new TextTableRow(true, fontSize, "T1", columnaligns, new string[] { "NO.", "Part Name", "Part Comment", "Part Size", "Quantity", "Table ID", "Pallet ID" }));
            pdfGenerator.AddTextTable(pageNum, xOffset, headYOfset, Color.White, Color.Black, fontSize, new TableParams(7, fontSize + fontInCellOffset, 20, 120, 120, 80, 30, 30, 30), "PART(S) STACKING INFORMATION", Align.LeftAlign, "T3", rowList.ToArray());
            rowList.Clear();

            headYOfset += (fontSize + fontInCellOffset);
            if (headYOfset > pageHeight - pageBottom)
            {
                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                pageNum++;
                yOffset = pageTop;
                headYOfset = yOffset;
            }

            uint tableHeadYOffset = headYOfset;

            // Name and comment use default alignment; the rest are centred.
            Align[] columnaligns2 = { Align.CenterAlign, default(Align), default(Align), Align.CenterAlign, Align.CenterAlign, Align.CenterAlign, Align.CenterAlign };
            TableParams tableParams = new TableParams(7, fontHeight, 20, 120, 120, 80, 30, 30, 30);
            // Used only to measure how many lines each row takes; it is never written to the PDF.
            TextAndTables tableCreator = new TextAndTables(new PageSize(pageWidth, pageHeight));
            // Configured with the same seven widths and 25-unit row height as tableParams, so its
            // line count matches the real table.
            tableCreator.SetParams(new TableParams(7, fontHeight, 20, 120, 120, 80, 30, 30, 30), new ColorSpec(Color.White), Align.LeftAlign, 3);

            foreach (System.Xml.XmlNode nodeItem in parts)
            {
                // The 25 units for this row are counted before the page test, as in the other
                // stack tables.
                headYOfset += fontHeight;
                if (headYOfset > pageHeight - pageBottom)
                {
                    //Add the table to document first
                    if (rowList.Count > 0)
                    {
                        pdfGenerator.AddTextTable(pageNum, xOffset, tableHeadYOffset, Color.White, Color.Black, fontSize, tableParams, "", Align.LeftAlign, "T1", rowList.ToArray());
                        rowList.Clear();
                    }

                    pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                    pageNum++;

                    yOffset = pageTop;
                    headYOfset = yOffset + fontHeight;
                    tableHeadYOffset = yOffset;

                    // On a page break the measuring table is ended and configured again, so it
                    // measures the new page's table from a fresh start.
                    tableCreator.EndTable(new ColorSpec(Color.Black), true);
                    tableCreator.SetParams(new TableParams(7, fontHeight, 20, 120, 120, 80, 30, 30, 30), new ColorSpec(Color.White), Align.LeftAlign, 3);
                }
                TextTableRow row = new TextTableRow(true, fontSize, "T1", columnaligns2, new String[] {
                    GetChildNodeText(nodeItem, "prt_num"), 
                    GetChildNodeText(nodeItem, "prt_name"), 
                    GetChildNodeText(nodeItem, "prt_comment"), 
                    GetChildNodeText(nodeItem, "prt_size"), 
                    GetChildNodeText(nodeItem, "prt_quantity"), 
                    GetChildNodeText(nodeItem, "prt_tableId"), 
                    GetChildNodeText(nodeItem, "prt_palletId") });

                rowList.Add(row);

                uint rowsAdded = 0;
                // When AddRow succeeds, rowsAdded minus one is the number of extra 25-unit lines.
                // Example: rowsAdded 3 adds 2 x 25 = 50 beyond the 25 already counted.
                if (tableCreator.AddRow(row, ref rowsAdded))
                {
                    rowsAdded--;
                    if (rowsAdded > 0)
                    {
                        headYOfset += (fontHeight * rowsAdded);
                    }
                }
            }

            if (rowList.Count > 0)
            {
                pdfGenerator.AddTextTable(pageNum, xOffset, tableHeadYOffset, Color.White, Color.Black, fontSize, tableParams, "", Align.LeftAlign, "T1", rowList.ToArray());
            }
            // The cursor ends at the bottom of the last row, wrapped lines included.
            yOffset = headYOfset;
            rowList.Clear();

            return true;
        }


        /// <summary>
        /// Starts a new page titled STACK SUMMARY REPORT at pageTop + 20. It then writes pictures,
        /// pallet table and part table in that order, on one shared cursor, so each starts below
        /// the previous one.
        /// </summary>
        private bool MakeStackSummary(System.Xml.XmlNode nodeIt, ref int pageNum, ref uint yOffset, ref uint xOffset)
        {
            if (nodeIt == null)
            {
                return false;
            }

            pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
            pageNum++;
            yOffset = pageTop + 20;
            pdfGenerator.AddText(pageNum, pageWidth / 2, yOffset, Color.White, Color.Black, 10, "STACK SUMMARY REPORT", Align.CenterAlign, "T3");

            MakeStackSummaryTableImages(nodeIt, ref pageNum, ref yOffset, ref xOffset);
            MakeStackSummaryPalletTable(nodeIt, ref pageNum, ref yOffset, ref xOffset);
            MakeStackSummaryPartTable(nodeIt, ref pageNum, ref yOffset, ref xOffset);

            return true;
        }

        /// <summary>
        /// Print size in points: pixels x 72 / dots per inch. Example: 600 pixels at 96 dpi gives
        /// 450. Any exception, such as a missing file, an empty name or a file that is not an
        /// image, returns false and leaves width and height unchanged.
        /// </summary>
        private bool GetImagePrintSize(String filename, ref uint width, ref uint height)
        {
            try
            {
                Bitmap image = new Bitmap(filename);
                width = (uint)(image.Width * 72 / image.HorizontalResolution);
                height = (uint)(image.Height * 72 / image.VerticalResolution);
                image.Dispose();
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }
        /// <summary>
        /// Raw pixel size. Any load failure returns false and leaves the outputs as they were.
        /// </summary>
        private bool GetImagePixelSize(String filename, ref uint width, ref uint height)
        {
            try
            {
                Bitmap image = new Bitmap(filename);
                width = (uint)image.Width;
                height = (uint)image.Height;
                image.Dispose();
                return true;
            }
            catch (Exception)
            {
            }
            return false;
        }

        //add this function to do image fit
        private void MakeNCFileLabel(System.Xml.XmlNode curNode, ref int pageNum, ref uint yOffset, ref uint xOffset, int repType)
        {
            if (curNode == null)
            {
                return;
            }

            uint barcodeWidth = 288;
            uint barcodeHeight = 20;
            uint curX = xOffset;
            uint curY = yOffset;

            System.Xml.XmlNode barCodeNode = null;
            if (1 == repType)
            {
                barCodeNode = curNode.SelectSingleNode("./n_params/ncfile_name_barcode");
            }
            else
            {
                barCodeNode = curNode.SelectSingleNode("./ncfile_name_barcode");
            }

            if (barCodeNode != null && System.IO.File.Exists(barCodeNode.InnerText))
            {
                Bitmap tmpImage = new Bitmap(barCodeNode.InnerText);
                uint pixelWidth = (uint)tmpImage.Width;
                uint pixelHeight = (uint)tmpImage.Height;

                if (pixelWidth > barcodeWidth)
                {
                    pixelWidth = barcodeWidth;
                }
                if (pixelHeight > barcodeHeight)
                {
                    pixelHeight = barcodeHeight;
                }
                tmpImage.Dispose();


                // The cursor moves by the image height first and the image goes at the new y. On
                // overflow, the image goes on a new page at pageTop and pageLeft, and yOffset
                // stays at pageTop.
                yOffset += pixelHeight;
                curY = yOffset;
                if (yOffset > pageHeight-pageBottom)
                {
                    pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                    curY = pageTop;
                    yOffset = pageTop;
                    curX = pageLeft;
                    pageNum++;
                }
                pdfGenerator.AddImage(pageNum, barCodeNode.InnerText, curX, curY, pixelWidth, pixelHeight);
            }
        }

        /// <summary>
        /// Same drawing as MakeNCFileLabel, but the barcode path is the text of the given node
        /// itself. With the defaults, a 400 x 30 image is drawn 288 x 20.
        /// </summary>
        private void MakeNextOperationLabel(System.Xml.XmlNode curNode, ref int pageNum, ref uint yOffset, ref uint xOffset)
        {
            if (curNode == null)
            {
                return;
            }

            uint barcodeWidth = 288;
            uint barcodeHeight = 20;
            uint curX = xOffset;
            uint curY = yOffset;

            System.Xml.XmlNode barCodeNode = curNode;


            if (barCodeNode != null && System.IO.File.Exists(barCodeNode.InnerText))
            {
                Bitmap tmpImage = new Bitmap(barCodeNode.InnerText);
                uint pixelWidth = (uint)tmpImage.Width;
                uint pixelHeight = (uint)tmpImage.Height;

                if (pixelWidth > barcodeWidth)
                {
                    pixelWidth = barcodeWidth;
                }
                if (pixelHeight > barcodeHeight)
                {
                    pixelHeight = barcodeHeight;
                }
                tmpImage.Dispose();


                yOffset += pixelHeight;
                curY = yOffset;
                // xOffset is not changed by the page break. Only the image itself is moved to
                // pageLeft.
                if (yOffset > pageHeight-pageBottom)
                {
                    pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                    curY = pageTop;
                    yOffset = pageTop;
                    curX = pageLeft;
                    pageNum++;
                }
                pdfGenerator.AddImage(pageNum, barCodeNode.InnerText, curX, curY, pixelWidth, pixelHeight);
            }
        }

        /// <summary>
        /// Fills pages with a grid of label images, xCount across and yCount down. Each image is
        /// drawn in its pixel size, clamped separately to labelWidth and labelHeight. The slot for
        /// column c and row r is x = (c - 1) x xPitch + PageLeft and y = r x yPitch + PageTop. With
        /// the defaults, the first three labels go to (11, 180), (312, 180) and (11, 324).
        /// </summary>
        private void MakePartInfoLabel(System.Collections.ArrayList prtList, ref int pageNum, bool newPage, uint PageWidth, uint PageHeight, uint PageTop, uint PageLeft, uint labelWidth, uint labelHeight, uint xCount, uint yCount, uint xPitch, uint yPitch)
        {
            uint curX = PageLeft;
            uint curY = PageTop;

            uint curXVal = 1;
            uint curYVal = 1;
            // testY is fixed at PageTop + yPitch. It forces a page before every label only when
            // one pitch already passes PageHeight - PageTop (756 with defaults).
            uint testY = PageTop + yPitch;

            uint sW = labelWidth;
            uint sH = labelHeight;


            Bitmap tmpImage = null;
            foreach (string orgPicFile in prtList)
            {
                // Every file is opened to read its size, and a missing file throws. The first list
                // from MakePartsLabel holds only existing files, but the second list is not
                // checked.
                tmpImage = new Bitmap(orgPicFile);
                sW = (uint)tmpImage.Width;
                sH = (uint)tmpImage.Height;
                if (sW > labelWidth)
                {
                    sW = labelWidth;
                }
                if (sH > labelHeight)
                {
                    sH = labelHeight;
                }

                tmpImage.Dispose();

                // A new page starts before the first label when newPage is set, and whenever the
                // rows are used up. With 2 x 5 that is after every tenth label. An empty list adds
                // no page even when newPage is true.
                if (testY > PageHeight - PageTop || newPage || curYVal > yCount)
                {
                    pdfGenerator.AddPage(PageWidth, PageHeight, 10, 10, 10, 10);
                    pageNum++;

                    newPage = false;
                    curYVal = 1;
                    curXVal = 1;
                }

                curY = curYVal * yPitch + PageTop;
                curX = (curXVal - 1) * xPitch + PageLeft;
                pdfGenerator.AddImage(pageNum, orgPicFile, curX, curY, sW, sH);

                // Labels fill left to right. After xCount labels the next row begins at column 1.
                curXVal++;
                if (curXVal > xCount)
                {
                    curYVal++;
                    curXVal = 1;
                }
            }
        }

        /// <summary>
        /// Prints two runs of label images. The first run holds part barcodes in a grid read from
        /// barcode_params. The second holds name labels from barcode_label_name, in the same grid
        /// with each slot cut to a quarter height. Sizes in barcode_params are inches multiplied by
        /// 72, so LabelWidth 3.5 becomes 252.
        /// </summary>
        private void MakePartsLabel(System.Xml.XmlNode rootNode, ref int pageNum, ref uint yOffset, ref uint xOffset, bool append)
        {
            if (rootNode == null)
            {
                return;
            }


            uint Width = pageWidth;
            uint Height = pageHeight;
            uint marginT = 36;
            // The defaults are floor(0.16 x 72) = 11 for the side margin and floor(4.19 x 72) =
            // 301 for the horizontal pitch.
            uint marginS = (uint)Math.Floor(0.16 * 72.0);

            uint labelWidth = 288;
            uint labelHeight = 144;

            uint w_num = 2;
            uint h_num = 5;

            uint hofset = (uint)Math.Floor(4.19 * 72.0);
            uint vpitch = 144;

            System.Xml.XmlNode barNode;
            try
            {
                // A missing barcode_params gives a null node, and reading ChildNodes then throws,
                // which takes the catch branch below.
                barNode = rootNode.SelectSingleNode("./barcode_params");
                foreach (System.Xml.XmlNode subNode in barNode.ChildNodes)
                {
                    if (subNode.Name == "LabelWidth")
                    {
                        labelWidth = (uint)(float.Parse(subNode.InnerText) * 72);
                    }
                    else if (subNode.Name == "LabelHeight")
                    {
                        labelHeight = (uint)(float.Parse(subNode.InnerText) * 72);
                    }
                    else if (subNode.Name == "Topmargin")
                    {
                        marginT = (uint)(float.Parse(subNode.InnerText) * 72);
                    }
                    else if (subNode.Name == "Sidemargin")
                    {
                        marginS = (uint)(float.Parse(subNode.InnerText) * 72);
                    }
                    else if (subNode.Name == "Verticalpitch")
                    {
                        vpitch = (uint)(float.Parse(subNode.InnerText) * 72);
                    }
                    else if (subNode.Name == "Horizontalpitch")
                    {
                        hofset = (uint)(float.Parse(subNode.InnerText) * 72);
                    }
                    else if (subNode.Name == "Xcount")
                    {
                        // Counts are parsed as whole numbers. A value such as "2.0" throws and
                        // sends all settings back to the defaults.
                        w_num = uint.Parse(subNode.InnerText);
                    }
                    else if (subNode.Name == "Ycount")
                    {
                        h_num = uint.Parse(subNode.InnerText);
                    }
                }
            }
            catch (Exception)
            {
                //there is no valid "barcode_params", set default values
                Width = pageWidth;
                Height = pageHeight;
                marginT = 36;
                marginS = (uint)Math.Floor(0.16 * 72.0);

                labelWidth = 288;
                labelHeight = 144;

                w_num = 2;
                h_num = 5;

                hofset = (uint)Math.Floor(4.19 * 72.0);
                vpitch = 144;
            }

            System.Xml.XmlNodeList partList;
            string newImage;
            {
                System.Collections.ArrayList fList;
                fList = new System.Collections.ArrayList();

                // Only the file name of each barcode is kept and put under XmlJobFilePath. Names
                // that do not exist there are dropped before printing.
                partList = rootNode.SelectNodes("./barcode_label/group_label/part_label/barcode");
                foreach (System.Xml.XmlNode node in partList)
                {
                    newImage = System.IO.Path.GetFileName(node.InnerText);
                    if (System.IO.File.Exists(this.XmlJobFilePath + newImage))
                    {
                        fList.Add(this.XmlJobFilePath + newImage);
                    }
                }
                // The append argument decides whether the first label run starts on a new page.
                // MakePDF passes false only for barcode-only files, which already start with an
                // empty first page.
                MakePartInfoLabel(fList, ref pageNum, append, Width, Height, marginT, marginS, labelWidth, labelHeight, w_num, h_num, hofset, vpitch);

                fList.Clear();
                partList = rootNode.SelectNodes("./barcode_label_name/group/item");
                foreach (System.Xml.XmlNode node in partList)
                {
                    // Every item must have an img attribute, or reading Value throws. These paths
                    // are not checked for existence.
                    fList.Add(this.XmlJobFilePath + System.IO.Path.GetFileName(node.Attributes["img"].Value));
                }

                // Name labels use a quarter of the label height in a quarter of the pitch slot:
                // with defaults, vpitch 144 - 108 = 36 and labelHeight 36, with 20 rows per page.
                // vpitch must be at least three quarters of labelHeight for this uint subtraction
                // to stay non-negative.
                vpitch -= (uint)(labelHeight * 0.75);
                labelHeight = (uint)(labelHeight * 0.25);

                h_num = h_num * 4;
                // The name labels always start on a new page, after the barcode labels.
                MakePartInfoLabel(fList, ref pageNum, true, Width, Height, marginT, marginS, labelWidth, labelHeight, w_num, h_num, hofset, vpitch);
            }
        }

        /// <summary>
        /// Opens the barcode form for the job without waiting for it to close. Exceptions from
        /// creating or showing the form are swallowed, so the PDF conversion continues either way.
        /// </summary>
        private void MakeBarcode(String xmlFileName)
        {
            try
            {
                FormPartBarcode barcodeForm = new FormPartBarcode();
                barcodeForm.SetXmlJobName(xmlFileName);
                barcodeForm.Show();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Does nothing if the XML file is missing. With delPDF it removes only "&lt;name&gt;.pdf"
        /// and "&lt;name&gt;-BarCode.pdf" and keeps the XML. Otherwise it collects every file the
        /// XML lists, plus derived barcode names and the XML itself, then deletes those that exist.
        /// Relative names are resolved with XmlJobFilePath, which holds whatever the last MakePDF
        /// call on this instance set.
        /// </summary>
        internal void DeleteXmlJobFile(string xmlFileName, bool delPDF)
        {
            if (!System.IO.File.Exists(xmlFileName))
            {
                return;
            }

            System.Collections.ArrayList fnList = new System.Collections.ArrayList();

            if (delPDF)
            {
                //delete pdf files but keep xml files.
                //so we can re-generate pdf file on different styles

                string orgFileName = xmlFileName.Substring(0, xmlFileName.LastIndexOf('.'));
                // Example: "C:\jobs\J1.xml" gives "C:\jobs\J1.pdf" and "C:\jobs\J1-BarCode.pdf".
                // Both are rooted, so GetFileWithPathName keeps them unchanged.
                fnList.Add(orgFileName + ".pdf");
                fnList.Add(orgFileName + "-BarCode.pdf");

                foreach (string string_value in fnList)
                {
                    string tmpFn = GetFileWithPathName(string_value);
                    // An existence check comes before each delete, so a missing PDF is skipped.
                    if (System.IO.File.Exists(tmpFn))
                    {
                        System.IO.File.Delete(tmpFn);
                    }
                }
            }
            else
            {
                XmlDocument tmpDoc;
                XmlNodeList items;
                XmlNodeList alist;

                // The list is built first and deleted last. Any exception while building the list
                // deletes nothing, while an exception partway through deleting leaves the
                // remaining files.
                try
                {
                    tmpDoc = new XmlDocument();
                    tmpDoc.Load(xmlFileName);

                    //the <pic> element, sheets' group picture;
                    //delete from temp directory;
                    items = tmpDoc.SelectNodes("./report/shts/sht_info/pic_group/pics/pic_info");
                    if (items != null)
                    {
                        foreach (XmlNode item in items)
                        {
                            fnList.Add(item.InnerText);
                        }
                    }

                    //the <pic_info> element, parts' picture;
                    //delete from temp directory;
                    items = tmpDoc.SelectNodes("./report/shts/sht_info/prts/prt_info/pic_info");
                    if (items != null)
                    {
                        foreach (XmlNode item in items)
                        {
                            fnList.Add(item.InnerText);
                        }
                    }

                    // This path covers part pictures listed directly under shts, outside any
                    // sheet.
                    items = tmpDoc.SelectNodes("./report/shts/prts/prt_info/pic_info");
                    if (items != null)
                    {
                        foreach (XmlNode item in items)
                        {
                            fnList.Add(item.InnerText);
                        }
                    }

                    //the <pic> element under element <sht_info>, each sheets' picture;
                    //delete from temp directory;
                    items = tmpDoc.SelectNodes("./report/shts/sht_info/pic");
                    if (items != null)
                    {
                        foreach (XmlNode item in items)
                        {
                            fnList.Add(item.InnerText);
                        }
                    }

                    //the first <pic> element under <shts> element;
                    //delete from temp directory;
                    items = tmpDoc.SelectNodes("./report/shts/pic");
                    if (items != null)
                    {
                        foreach (XmlNode item in items)
                        {
                            fnList.Add(item.InnerText);
                        }
                    }

                    //the QR-barcodes, need to delete
                    items = tmpDoc.SelectNodes("./report/barcode_label/group_label/part_label/barcode");
                    if (items != null)
                    {
                        foreach (XmlNode item in items)
                        {
                            fnList.Add(item.InnerText);
                        }
                    }

                    // Failures while reading the name-label items are swallowed here, so the other
                    // collected files are still deleted.
                    try
                    {
                        items = tmpDoc.SelectNodes("./report/barcode_label_name/group/item");
                        if (items != null)
                        {
                            foreach (XmlNode item in items)
                            {
                                if (item.Attributes != null && item.Attributes["img"] != null)
                                {
                                    fnList.Add(item.Attributes["img"].InnerText);
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }

                    //codebar xml file
                    items = tmpDoc.SelectNodes("./report/xml_barcode_report");
                    // Each referenced barcode XML that exists is loaded. Its barcodes are added in
                    // two spellings, and the XML file itself is added too: "P1-barcode.jpg" also
                    // yields "P1-PRT-barcode.jpg". These names are resolved against the main job
                    // folder, not the folder of the barcode XML.
                    if (items != null)
                    {
                        foreach (XmlNode item in items)
                        {
                            if (System.IO.File.Exists(item.InnerText))
                            {
                                XmlDocument codeDoc = new XmlDocument();
                                codeDoc.Load(item.InnerText);

                                //Just clear all files.
                                alist = codeDoc.SelectNodes("./report/barcode_label/group_label/part_label/barcode");
                                foreach (XmlNode partItem in alist)
                                {
                                    fnList.Add(partItem.InnerText);
                                    fnList.Add(partItem.InnerText.Replace("-barcode.jpg", "-PRT-barcode.jpg"));
                                }

                                fnList.Add(item.InnerText);
                            }
                        }
                    }

                    // Adds the job's own barcodes again, this time with the -PRT- variants.
                    // Duplicates in the list are harmless because each delete checks existence
                    // first.
                    items = tmpDoc.SelectNodes("./report/barcode_label/group_label/part_label/barcode");
                    if (items != null)
                    {
                        foreach (XmlNode item in items)
                        {
                            fnList.Add(item.InnerText);
                            fnList.Add(item.InnerText.Replace("-barcode.jpg", "-PRT-barcode.jpg"));
                        }
                    }

                    //all files added by stack report
                    items = tmpDoc.SelectNodes("./report/shts/sht_info/stk_sht_BarCode");
                    if (items != null)
                    {
                        foreach (XmlNode item in items)
                        {
                            fnList.Add(item.InnerText);
                        }
                    }
                    items = tmpDoc.SelectNodes("./report/stk_sht_info/stk_sht_BarCode");
                    if (items != null)
                    {
                        foreach (XmlNode item in items)
                        {
                            fnList.Add(item.InnerText);
                        }
                    }

                    items = tmpDoc.SelectNodes("./report/shts/sht_info/stk_pro_BarCode");
                    if (items != null)
                    {
                        foreach (XmlNode item in items)
                        {
                            fnList.Add(item.InnerText);
                        }
                    }
                    items = tmpDoc.SelectNodes("./report/stk_sht_info/stk_pro_BarCode");
                    if (items != null)
                    {
                        foreach (XmlNode item in items)
                        {
                            fnList.Add(item.InnerText);
                        }
                    }

                    items = tmpDoc.SelectNodes("./report/shts/sht_info/stk_mac_BarCode");
                    if (items != null)
                    {
                        foreach (XmlNode item in items)
                        {
                            fnList.Add(item.InnerText);
                        }
                    }
                    items = tmpDoc.SelectNodes("./report/stk_sht_info/stk_mac_BarCode");
                    if (items != null)
                    {
                        foreach (XmlNode item in items)
                        {
                            fnList.Add(item.InnerText);
                        }
                    }
                    //the <stkpic> element under element <sht_info>, each sheets' picture;
                    //delete from temp directory;
                    items = tmpDoc.SelectNodes("./report/shts/sht_info/stkpic");
                    if (items != null)
                    {
                        foreach (XmlNode item in items)
                        {
                            fnList.Add(item.InnerText);
                        }
                    }
                    items = tmpDoc.SelectNodes("./report/stk_shtspic/stkpic");
                    if (items != null)
                    {
                        foreach (XmlNode item in items)
                        {
                            fnList.Add(item.InnerText);
                        }
                    }

                    //the stack part name
                    items = tmpDoc.SelectNodes("./report/shts/sht_info/stk_prt_info/prt_BarCode");
                    if (items != null)
                    {
                        foreach (XmlNode item in items)
                        {
                            fnList.Add(item.InnerText);
                        }
                    }
                    items = tmpDoc.SelectNodes("./report/stk_prts_info/stk_prt_info/prt_BarCode");
                    if (items != null)
                    {
                        foreach (XmlNode item in items)
                        {
                            fnList.Add(item.InnerText);
                        }
                    }
                    {
                        // Stack part barcode names are derived rather than read: every distinct
                        // layout name is combined with every distinct part name. Two layouts and
                        // three parts give six names such as "L1-P1-prt-barcode.jpg".
                        items = tmpDoc.SelectNodes("./report/shts/sht_info");
                        if (items != null)
                        {
                            System.Collections.ArrayList sheetNameList = new System.Collections.ArrayList();
                            System.Collections.ArrayList partNameList = new System.Collections.ArrayList();
                            foreach (XmlNode item in items)
                            {
                                XmlNode layoutItem = item.SelectSingleNode("stk_layout_name");
                                if (layoutItem != null)
                                {
                                    // Contains keeps each layout name once, so repeated layouts
                                    // across sheets do not multiply the derived names.
                                    if (sheetNameList.Contains(layoutItem.InnerText) == false) sheetNameList.Add(layoutItem.InnerText);
                                }
                                XmlNodeList aList = item.SelectNodes("stk_prt_info");
                                if (aList != null)
                                {
                                    foreach (XmlNode sitem in aList)
                                    {
                                        XmlNode partItem = sitem.SelectSingleNode("prt_name");
                                        if (partItem != null)
                                        {
                                            if (partNameList.Contains(partItem.InnerText) == false) partNameList.Add(partItem.InnerText);
                                        }
                                    }
                                }
                            }

                            foreach (string sheetItem in sheetNameList)
                            {
                                foreach (string partItem in partNameList)
                                {
                                    string bar_prtfile = sheetItem + "-" + partItem + "-prt-barcode.jpg";
                                    fnList.Add(bar_prtfile);
                                }
                            }
                        }
                    }

                    // Job-level next-operation and NC file barcodes, read from the root's n_params
                    // when present.
                    XmlNode nextOpBarcode = tmpDoc.DocumentElement.SelectSingleNode("./n_params/next_operation_barcode");
                    if (nextOpBarcode != null)
                    {
                        fnList.Add(nextOpBarcode.InnerText);
                    }

                    XmlNode ncFileBarcode = tmpDoc.DocumentElement.SelectSingleNode("./n_params/ncfile_name_barcode");
                    if (ncFileBarcode != null)
                    {
                        fnList.Add(ncFileBarcode.InnerText);
                    }

                    // Per-sheet NC file barcodes, one per sht_info that has one.
                    items = tmpDoc.DocumentElement.SelectNodes("./shts/sht_info");
                    if (items != null)
                    {
                        foreach (XmlNode item in items)
                        {
                            XmlNode sheetNcBarcode = item.SelectSingleNode("ncfile_name_barcode");
                            if (sheetNcBarcode != null)
                            {
                                fnList.Add(sheetNcBarcode.InnerText);
                            }
                        }
                    }

                    // The XML is added last, so the files it lists are deleted before the XML
                    // itself.
                    fnList.Add(xmlFileName);

                    foreach (String string_value in fnList)
                    {
                        string tmpFn = GetFileWithPathName(string_value);
                        if (System.IO.File.Exists(tmpFn))
                        {
                            System.IO.File.Delete(tmpFn);
                        }
                    }
                }
                catch (Exception)
                {
                    // Errors are swallowed; the caller gets no sign that deletion stopped.
                    tmpDoc = null;
                }
            }
        }

        /// <summary>
        /// Converts the XML into a PDF with the same path and a .pdf extension, and optionally
        /// opens the barcode form first. It returns false if the XML is missing or any exception
        /// occurs. It returns true otherwise, even when OutputPDF reports failure. Messages are
        /// shown only when bShowMsg is set.
        /// </summary>
        public bool MakePDF(string xmlFileName, bool bShowMsg, bool checkBarcode)
        {
            if (!System.IO.File.Exists(xmlFileName))
            {
                if (bShowMsg)
                {
                    System.Windows.Forms.MessageBox.Show(xmlFileName + " does not exist.");
                }
                return false;
            }

            if (checkBarcode)
            {
                // The barcode form is opened before the XML is loaded for the PDF, and its
                // failures are ignored.
                MakeBarcode(xmlFileName);
            }

            bool blRtn = false;
            try
            {
                //this loads xml file
                XmlDocument reportDoc = new XmlDocument();
                reportDoc.Load(xmlFileName);

                //check xml-styles
                int styleIndex = 0;
                // Only the first xml-stylesheet instruction is checked. Its href picks style 3, 2
                // or 1, and any other href leaves 0. With style 0 and a shts element, no section
                // branch runs and only the first empty page is output.
                foreach (XmlNode node in reportDoc.ChildNodes)
                {
                    if (node.NodeType == XmlNodeType.ProcessingInstruction && node.Name == "xml-stylesheet")
                    {
                        string bufferText = node.InnerText;
                        if (bufferText.IndexOf("href=\"ReportStyleSheet.xsl\"") != -1)
                        {
                            styleIndex = 3;
                            break;
                        }
                        else if (bufferText.IndexOf("href=\"ReportStyleAllSheet.xsl\"") != -1)
                        {
                            styleIndex = 2;
                            break;
                        }
                        else if (bufferText.IndexOf("href=\"NCReportStyleSheet.xsl\"") != -1)
                        {
                            styleIndex = 1;
                            break;
                        }
                        break;
                    }
                }
				
				// RptType is optional; only a report that gives 0 has its PDF removed again below. A
				// non-numeric value throws and ends the conversion.
				int repTy = -1;
                foreach (XmlAttribute attr in reportDoc.DocumentElement.Attributes)
                {
                    if(attr.Name == "RptType")
                    	  repTy = int.Parse(attr.Value);
                }	

                // Only style 2 checks for a stack summary. The flag then controls both MakeSheets
                // and the summary pages.
                if (styleIndex == 2)
                {
                    this.hasStackSummary = null != reportDoc.SelectSingleNode("/report/stk_summary");
                }

                // Everything up to and including the last backslash: "C:\jobs\J1.xml" gives
                // "C:\jobs\". A name without a backslash gives "", so relative names resolve
                // against the working directory.
                XmlJobFilePath = xmlFileName.Substring(0, xmlFileName.LastIndexOf('\\') + 1);
                // Drops the last three characters and adds "pdf": "J1.xml" becomes "J1.pdf". This
                // assumes a three-letter extension.
                string pdfFileName = xmlFileName.Substring(0, xmlFileName.Length - 3) + "pdf";

                //if this is a barcode xml file
                System.Xml.XmlNode node2 = reportDoc.SelectSingleNode("//shts");
                // //shts searches the whole document. Without it the file is treated as
                // barcode-only (style 4) whatever the stylesheet said. The changed margins stay on
                // this instance for later calls.
                if (node2 == null)
                {
                    this.pageTop = pageBottom = 36;
                    this.pageLeft = 11;
                    styleIndex = 4;
                }

                pdfGenerator = new PDFGenerator(pdfFileName);

                //add the very first page if no pages in it
                if (pdfGenerator.PageCount() <= 0)
                {
                    pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                }

                // The cursor starts at the top-left margin, which differs for barcode-only files.
                uint yOffset = pageTop;
                uint xOffset = pageLeft;

                //add new page for job info
                int pageNum = 1;

                // Full report: time stamp, job name and nesting parameters on page 1, then every
                // sheet, the job tool list, and the labels.
                if (styleIndex == 3)
                {
                    MakeTimeStamp(reportDoc.DocumentElement.SelectSingleNode("./report_date"), ref pageNum, ref yOffset, ref xOffset);
                    MakeJobName(reportDoc.DocumentElement.SelectSingleNode("./job_name"), ref pageNum, ref yOffset, ref xOffset);
                    MakeNestingParameters(reportDoc.DocumentElement.SelectSingleNode("./n_params"), ref pageNum, ref yOffset, ref xOffset);
                    MakeSheets(reportDoc.DocumentElement.SelectSingleNode("./shts"), ref pageNum, ref yOffset, ref xOffset);
                    MakeTotalTools(reportDoc.DocumentElement.SelectSingleNode("./totaltools"), ref pageNum, ref yOffset, ref xOffset);
                    MakePartsLabel(reportDoc.DocumentElement, ref pageNum, ref yOffset, ref xOffset, true);
                }
                else if (styleIndex == 2)
                {
                    // Same order as style 3, plus the stack summary pages before the labels when
                    // /report/stk_summary exists.
                    MakeTimeStamp(reportDoc.DocumentElement.SelectSingleNode("./report_date"), ref pageNum, ref yOffset, ref xOffset);
                    MakeJobName(reportDoc.DocumentElement.SelectSingleNode("./job_name"), ref pageNum, ref yOffset, ref xOffset);
                    MakeNestingParameters(reportDoc.DocumentElement.SelectSingleNode("./n_params"), ref pageNum, ref yOffset, ref xOffset);
                    MakeSheets(reportDoc.DocumentElement.SelectSingleNode("./shts"), ref pageNum, ref yOffset, ref xOffset);
                    MakeTotalTools(reportDoc.DocumentElement.SelectSingleNode("./totaltools"), ref pageNum, ref yOffset, ref xOffset);

                    // hasStackSummary was set above, so the same flag already told MakeSheets to
                    // skip the per-sheet stack sections.
                    if (this.hasStackSummary)
                    {
                        MakeStackSummary(reportDoc.DocumentElement.SelectSingleNode("./stk_summary"), ref pageNum, ref yOffset, ref xOffset);
                    }

                    //labels added 
                    MakePartsLabel(reportDoc.DocumentElement, ref pageNum, ref yOffset, ref xOffset, true);
                }
                else if (styleIndex == 1)	//for NC file report
                {
                    // In NC reports the root itself describes one sheet: sheet_name is required at
                    // the root, layout data comes from n_params, and parts, picture and tools come
                    // from shts.
                    System.Xml.XmlNode sheetNode = reportDoc.DocumentElement.SelectSingleNode("./shts");
                    MakeTimeStamp(reportDoc.DocumentElement.SelectSingleNode("./report_date"), ref pageNum, ref yOffset, ref xOffset);
                    string strSheetTitle = "SHEET NAME: " + reportDoc.DocumentElement.SelectSingleNode("./sheet_name").InnerText;
                    pdfGenerator.AddText(pageNum, pageWidth / 2, yOffset, Color.White, Color.Black, 10, strSheetTitle, Align.CenterAlign, "T3");
                    // repType 1 makes MakeSheetParameters read n_params fallbacks and add the
                    // next-operation row and barcode.
                    MakeSheetParameters(reportDoc.DocumentElement, ref pageNum, ref yOffset, ref xOffset, 1);
                    MakeLayoutInformation(reportDoc.DocumentElement.SelectSingleNode("./n_params"), ref pageNum, ref yOffset, ref xOffset);
                    MakePartsInformation(sheetNode, ref pageNum, ref yOffset, ref xOffset);

                    MakeSheetPicture(sheetNode, strSheetTitle, ref pageNum, ref yOffset, ref xOffset);

                    // Stack data for NC reports sits under the root, with pallets and stacked
                    // parts in stk_pallets_info and stk_prts_info.
                    MakeSheetStackInformation(reportDoc.DocumentElement, 1, ref pageNum, ref yOffset, ref xOffset);
                    MakePalletsStackInformation(reportDoc.DocumentElement.SelectSingleNode("./stk_pallets_info"), ref pageNum, ref yOffset, ref xOffset);
                    MakePartsStackInformation(reportDoc.DocumentElement.SelectSingleNode("./stk_prts_info"), ref pageNum, ref yOffset, ref xOffset);

                    MakeToolInfo(sheetNode, ref pageNum, ref yOffset, ref xOffset);

                    //labels added
                    MakePartsLabel(reportDoc.DocumentElement, ref pageNum, ref yOffset, ref xOffset, true);
                }
                else if (styleIndex == 4)
                {
                    //just add labels; for BarCode Only
                    MakePartsLabel(reportDoc.DocumentElement, ref pageNum, ref yOffset, ref xOffset, false);
                }

				//xOffset,yOffset isn't used here.
                if (!pdfGenerator.OutputPDF())
                {
                    // A failed output only shows a message; blRtn below still becomes true.
                    if (bShowMsg)
                    {
                        System.Windows.Forms.MessageBox.Show("Call OutputPDF failed.");
                    }
                }
                else if(repTy == 0 && (styleIndex == 2 || styleIndex == 1))
                {
              	  // For RptType 0 reports in styles 2 and 1, the PDF just written and its -BarCode
              	  // companion are deleted again, and the XML is kept.
              	  DeleteXmlJobFile(xmlFileName, true);
                }
                blRtn = true;
            }
            catch (Exception outExp)
            {
                // Any exception during loading or drawing lands here. No PDF is output for that
                // call, and the method returns false.
                if (bShowMsg)
                {
                    System.Windows.Forms.MessageBox.Show(outExp.Message);
                }
            }

            // The generator and the stack summary flag are dropped so that the next call starts
            // with a new document.
            pdfGenerator = null;
            hasStackSummary = false;
            return blRtn;
        }
    }
}
