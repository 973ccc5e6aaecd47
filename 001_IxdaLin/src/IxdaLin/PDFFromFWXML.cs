/*
 * Builds PDF reports from nesting XML with PDFLibrary's PDFGenerator, drawing headings,
 * label/value tables, part blocks, pictures and tool tables onto 612 × 792 pages. MakePDFFromFWXML
 * reads the XML into DataSet tables and picks a one-sheet layout or a job-plus-sheets layout from
 * what IsMultipleReportXML returns, then can delete the inputs. MakePDFFromFWXMLNextNest instead
 * walks a single XmlDocument with XPath. Every writer receives the same generator, page number and
 * y cursor by ref, so each one continues where the previous one stopped. The sheet writers compare
 * the cursor with pageHeight - pageBottom before drawing, and past that limit they add a page and
 * move the cursor back near pageTop.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Data;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using PDFLibrary;

namespace IxdaLin
{
    static partial class PDFFromFWXML
    {
        /// <summary>
        /// Writes the job header of a multi-sheet report. This is a centred 12-point job name from
        /// row 0 of report and a two-column NESTING PARAMETERS table from row 0 of n_params plus
        /// every prts_total row. It makes no page-break check and runs first in
        /// MakePDFFromMultipleFWXML, so starting from yOffset 40 it puts the name at 60 and the
        /// table at 80. It returns false only when the generator is null; a missing table or column
        /// surfaces as an exception from the DataSet.
        /// </summary>
        static bool MakePDFFromFWJOBXML(ref PDFLibrary.PDFGenerator pdfGenerator, string xmlFilePath, ref int pageNum, uint pageWidth, uint pageHeight,
                                         uint pageTop, uint pageBottom, uint fontSize, uint fontInCellOffset, ref uint yOffset, ref uint xOffset, bool popMSG)
        {
            if (pdfGenerator == null)
            {
                if (popMSG)
                    System.Windows.Forms.MessageBox.Show("No pdfGenerator");
                return false;
            }

            // Adds the first page when the generator has none yet; pageNum is not changed here, so
            // the caller's value of 1 already points at it.
            if (pdfGenerator.PageCount() <= 0)
            {
                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
            }

            DataSet ds = new DataSet();
            // ReadXml turns the file into named DataTables. Every lookup below indexes row 0 of a
            // named table, so each of those tables needs at least one row.
            ds.ReadXml(xmlFilePath);
            // Moves the cursor 20 down before the title line; with the 40-point top margin the
            // name lands at 60.
            yOffset += 20;

            // x is pageWidth / 2 = 306 with CenterAlign, so the job name is centred on the page
            // width.
            pdfGenerator.AddText(pageNum, pageWidth / 2, yOffset, System.Drawing.Color.White, System.Drawing.Color.Black, 12, 
                                 "JOB NAME: " + ds.Tables["report"].Rows[0]["job_name"].ToString(), PDFLibrary.Align.CenterAlign, "T3");
            yOffset += 20;
            // One alignment per cell: each TextTableRow here has two cells, a label and its value.
            Align[] aligns = { Align.LeftAlign, Align.LeftAlign };
            List<TextTableRow> list = new List<TextTableRow>() { };
            String strTotalParts;

            string strTitle = "NESTING PARAMETERS";
            list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                        new string[] { "UNIT: ", ds.Tables["n_params"].Rows[0]["units"].ToString() }));
            list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                        new string[] { "TOTAL SHEETS: ", ds.Tables["n_params"].Rows[0]["total_shts"].ToString() }));
            list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                        new string[] { "DISTANCE BETWEEN PARTS: ", ds.Tables["n_params"].Rows[0]["dis_bet_prts"].ToString() }));
            list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                        new string[] { "CONNECTING DISTANCE:", ds.Tables["n_params"].Rows[0]["conn_dis"].ToString() }));

            strTotalParts = "";
            // Each prts_total row adds its total_prts value followed by a space, so values 12 and
            // 5 give "12 5 " with a trailing space. A table with no rows leaves the value cell
            // empty.
            foreach (DataRow dr in ds.Tables["prts_total"].Rows)
            {
                strTotalParts += dr["total_prts"].ToString() + " ";
            }
            list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                        new string[] { "TOTAL PARTS:", strTotalParts }));

            // Widths 150 and 350 span 500 points, from x 40 to 540 when xOffset is 40. The
            // returned line count drives the cursor advance below, and each line is fontSize +
            // fontInCellOffset = 12 points with the callers' settings.
            uint ttLines = pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize,
                                                    new TableParams(2, fontSize + fontInCellOffset, new uint[] { 150, 350 }),
                                                    strTitle, PDFLibrary.Align.LeftAlign, "T3", list.ToArray());
            // Moves past the table plus a 30-point gap: a returned count of 6 gives 6 × 12 = 72,
            // then 30 more, so the cursor goes from 80 to 182.
            yOffset += (fontSize + fontInCellOffset) * ttLines;
            yOffset += 30;

            if (list.Count > 0) list.Clear();
            // Disposes the DataSet once every value has been copied into the strings handed to the
            // generator.
            if (ds != null)
            {
                ds.Dispose();
            }
            return true;
        }

        /// <summary>
        /// Returns the row's value as text when the table has the column, else an empty string, so
        /// a part field missing from the XML prints as an empty value instead of throwing. A DBNull
        /// value also converts to an empty string through ToString.
        /// </summary>
        static string GetColumnValue(DataColumnCollection tbColumns, DataRow dr, string strColName)
        {
            if (tbColumns.Contains(strColName))
            {
                return dr[strColName].ToString();
            }

            return "";
        }

        /// <summary>
        /// Renders one sheet from its XML: a heading, a PARAMETERS table, a LAYOUT INFORMATION
        /// table, a PART INFORMATION grid, the sheet picture and, when present, a tool table, each
        /// advancing the shared yOffset. The optional inputs are the clamp_loca and tool_info
        /// tables, the no_shts, est_time and tool_angle columns, the part fields read through
        /// GetColumnValue, and the picture file. Any other missing table or column throws. It
        /// returns false only for a null generator.
        /// </summary>
        static bool MakePDFFromFWXMLBase(ref PDFLibrary.PDFGenerator pdfGenerator, string xmlFilePath, int shtNum, ref int pageNum, uint pageWidth, uint pageHeight, 
                                         uint pageTop, uint pageBottom, uint fontSize, uint fontInCellOffset, ref uint yOffset, ref uint xOffset, bool popMSG)
        {
            if (pdfGenerator == null)
            {
                if (popMSG)
                    System.Windows.Forms.MessageBox.Show("No pdfGenerator.");
                return false;
            }

            if (pdfGenerator.PageCount() <= 0)
            {
                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
            }

            DataSet ds = new DataSet();
            ds.ReadXml(xmlFilePath);
            yOffset += 20;

            
            // A cursor past 752 (792 - 40) moves to a new page and restarts 20 below the top, at
            // 60, keeping the gap added just above.
            if (yOffset > pageHeight - pageBottom)
            {
                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                ++pageNum;
                yOffset = pageTop + 20;
            }

            // shtNum 0 comes from the single-sheet path and prints "SHEET NAME: name". A job
            // passes 1, 2, … and prints "SHEET 1 : name" and so on.
            if (shtNum == 0)
            {
                pdfGenerator.AddText(pageNum, pageWidth / 2, yOffset, System.Drawing.Color.White, System.Drawing.Color.Black, 10, 
                                    "SHEET NAME: " + ds.Tables["report"].Rows[0]["sheet_name"].ToString(), PDFLibrary.Align.CenterAlign, "T3");
            }
            else
            {
                pdfGenerator.AddText(pageNum, pageWidth / 2, yOffset, System.Drawing.Color.White, System.Drawing.Color.Black, 10, 
                                    "SHEET " + shtNum.ToString() + " : " + ds.Tables["report"].Rows[0]["sheet_name"].ToString(), PDFLibrary.Align.CenterAlign, "T3");
            }
            yOffset += 20;
            // The check is repeated because the heading added another 20. Here the new page starts
            // at pageTop itself.
            if (yOffset > pageHeight - pageBottom)
            {
                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                ++pageNum;
                yOffset = pageTop;
            }

            // Row 0 of n_params supplies every parameter and layout value for the sheet.
            DataTable dtNParams = ds.Tables["n_params"];

           
            List<TextTableRow> list = new List<TextTableRow>() { };
            Align[] aligns = { Align.LeftAlign, Align.LeftAlign };

            // lastLine tracks the predicted bottom of the rows gathered so far. yOffset stays at
            // the top of the table still being built, and each flushed table is drawn at yOffset.
            uint lastLine;
            string strTitle = "PARAMETERS";
            // Receives the line count of the table drawn after the four parameter rows; the cursor
            // advance after that table is based on it.
            uint ttLines = 0;

            lastLine = yOffset;
            // Tests room for this row plus one spare: lastLine + 2 × (7 + 5) < 752, so the row is
            // added while lastLine is below 728. Otherwise the rows gathered so far are drawn
            // under the current title and a page is added. The list then restarts with this row,
            // the title is blanked so the continuation has no heading, and both cursors move to
            // pageTop.
            if (lastLine + fontSize * 2 + fontInCellOffset * 2 < pageHeight - pageBottom)
            {
                list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                        new string[] { "UNIT: ", dtNParams.Rows[0]["units"].ToString() }));
                lastLine += fontSize + fontInCellOffset;
            } else
            {
                // Flushes the rows gathered so far on the current page before the break. The
                // 100/400 widths match the final table, so the split pieces line up.
                pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize,
                                                        new TableParams(2, fontSize + fontInCellOffset, new uint[] { 100, 400 }),
                                                        strTitle, PDFLibrary.Align.LeftAlign, "T3", list.ToArray());
                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                ++pageNum;
                list.Clear();
                list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                        new string[] { "UNIT: ", dtNParams.Rows[0]["units"].ToString() }));
                strTitle = "";
                yOffset = pageTop;
                lastLine = yOffset;
            }


            // Same room test and break sequence as the UNIT row, here for the sheet_name value of
            // n_params.
            if (lastLine + fontSize * 2 + fontInCellOffset * 2 < pageHeight - pageBottom)
            {
                list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                        new string[] { "SHEET FILE PATH: ", dtNParams.Rows[0]["sheet_name"].ToString() }));
                lastLine += fontSize + fontInCellOffset;
            }
            else
            {
                pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize,
                                                        new TableParams(2, fontSize + fontInCellOffset, new uint[] { 100, 400 }),
                                                        strTitle, PDFLibrary.Align.LeftAlign, "T3", list.ToArray());
                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                ++pageNum;
                list.Clear();
                list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                        new string[] { "SHEET FILE PATH: ", dtNParams.Rows[0]["sheet_name"].ToString() }));
                strTitle = "";
                yOffset = pageTop;
                lastLine = yOffset;
            }


            // Same room test and break sequence, for the program value.
            if (lastLine + fontSize * 2 + fontInCellOffset * 2 < pageHeight - pageBottom)
            {
                list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                        new string[] { "PROGRAM: ", dtNParams.Rows[0]["program"].ToString() }));
                lastLine += fontSize + fontInCellOffset;
            }
            else
            {
                pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize,
                                                        new TableParams(2, fontSize + fontInCellOffset, new uint[] { 100, 400 }),
                                                        strTitle, PDFLibrary.Align.LeftAlign, "T3", list.ToArray());
                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                ++pageNum;
                list.Clear();
                list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                        new string[] { "PROGRAM: ", dtNParams.Rows[0]["program"].ToString() }));
                strTitle = "";
                yOffset = pageTop;
                lastLine = yOffset;
            }


            // Same room test and break sequence, for the machine value.
            if (lastLine + fontSize * 2 + fontInCellOffset * 2 < pageHeight - pageBottom)
            {
                list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                        new string[] { "MACHINE: ", dtNParams.Rows[0]["machine"].ToString() }));
                lastLine += fontSize + fontInCellOffset;
            }
            else
            {
                pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize,
                                                        new TableParams(2, fontSize + fontInCellOffset, new uint[] { 100, 400 }),
                                                        strTitle, PDFLibrary.Align.LeftAlign, "T3", list.ToArray());
                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                ++pageNum;
                list.Clear();
                list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                        new string[] { "MACHINE: ", dtNParams.Rows[0]["machine"].ToString() }));
                strTitle = "";
                yOffset = pageTop;
                lastLine = yOffset;
            }


            ttLines += pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize,
                                                        new TableParams(2, fontSize + fontInCellOffset, new uint[] { 100, 400 }),
                                                        strTitle, PDFLibrary.Align.LeftAlign, "T3", list.ToArray());
            // Advances 12 points per returned line, then adds a 20-point gap: at yOffset 80 with a
            // returned count of 5 the cursor ends at 80 + 60 + 20 = 160.
            yOffset += (fontSize + fontInCellOffset) * ttLines;
            list.Clear();
            yOffset += 20;





            // Next Page
            if (yOffset > pageHeight - pageBottom)
            {
                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                ++pageNum;
                yOffset = pageTop;
            }

            // The layout table has four cells per row, two label/value pairs side by side, in
            // widths 100, 150, 100 and 150.
            aligns = new Align[] { Align.LeftAlign, Align.LeftAlign, Align.LeftAlign, Align.LeftAlign };

            lastLine = yOffset;
            strTitle = "LAYOUT INFORMATION";
            // Here lastLine advances by one row before the test, so a row is kept while its bottom
            // stays below 752. For example, a table starting at 740 gives 752 < 752, which fails,
            // so the table breaks at once.
            if ((lastLine += fontSize + fontInCellOffset) < pageHeight - pageBottom)
            {
                list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                        new string[] { "SHEET SIZE: ", dtNParams.Rows[0]["sht_size"].ToString(), "SHEET UTILIZATION: ", dtNParams.Rows[0]["utilization"].ToString() }));
            }
            else
            {
                pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize,
                                                new TableParams(4, fontSize + fontInCellOffset, new uint[] { 100, 150, 100, 150 }),
                                                strTitle, PDFLibrary.Align.LeftAlign, "T3", list.ToArray());
                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                ++pageNum;
                list.Clear();
                list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                        new string[] { "SHEET SIZE: ", dtNParams.Rows[0]["sht_size"].ToString(), "SHEET UTILIZATION: ", dtNParams.Rows[0]["utilization"].ToString() }));
                strTitle = "";
                yOffset = pageTop;
                lastLine = yOffset;
            }


            if ((lastLine += fontSize + fontInCellOffset) < pageHeight - pageBottom)
            {
                list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                    new string[] { "MATERIAL GROUP: ", dtNParams.Rows[0]["materialGroup"].ToString(), "MATERIAL TYPE: ", dtNParams.Rows[0]["material"].ToString() }));
            }
            else
            {
                pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize,
                                                new TableParams(4, fontSize + fontInCellOffset, new uint[] { 100, 150, 100, 150 }),
                                                strTitle, PDFLibrary.Align.LeftAlign, "T3", list.ToArray());
                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                ++pageNum;
                list.Clear();
                list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                    new string[] { "MATERIAL GROUP: ", dtNParams.Rows[0]["materialGroup"].ToString(), "MATERIAL TYPE: ", dtNParams.Rows[0]["material"].ToString() }));
                strTitle = "";
                yOffset = pageTop;
                lastLine = yOffset;
            }


            if ((lastLine += fontSize + fontInCellOffset) < pageHeight - pageBottom)
            {
                list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                    new string[] { "SHEET AREA: ", dtNParams.Rows[0]["totalarea"].ToString(), "TOTAL PART AREA: ", dtNParams.Rows[0]["partarea"].ToString() }));
            }
            else
            {
                pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize,
                                                new TableParams(4, fontSize + fontInCellOffset, new uint[] { 100, 150, 100, 150 }),
                                                strTitle, PDFLibrary.Align.LeftAlign, "T3", list.ToArray());
                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                ++pageNum;
                list.Clear();
                list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                    new string[] { "SHEET AREA: ", dtNParams.Rows[0]["totalarea"].ToString(), "TOTAL PART AREA: ", dtNParams.Rows[0]["partarea"].ToString() }));
                strTitle = "";
                yOffset = pageTop;
                lastLine = yOffset;
            }


            if ((lastLine += fontSize + fontInCellOffset) < pageHeight - pageBottom)
            {
                list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                    new string[] { "THICKNESS: ", dtNParams.Rows[0]["thickness"].ToString(), "CUT AREA: ", dtNParams.Rows[0]["cutarea"].ToString() }));
            }
            else
            {
                pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize,
                                                new TableParams(4, fontSize + fontInCellOffset, new uint[] { 100, 150, 100, 150 }),
                                                strTitle, PDFLibrary.Align.LeftAlign, "T3", list.ToArray());
                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                ++pageNum;
                list.Clear();
                list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                    new string[] { "THICKNESS: ", dtNParams.Rows[0]["thickness"].ToString(), "CUT AREA: ", dtNParams.Rows[0]["cutarea"].ToString() }));
                strTitle = "";
                yOffset = pageTop;
                lastLine = yOffset;
            }

            // Both strings start empty and are filled only when their source exists. The extra row
            // below is written only if at least one of them is non-empty.
            String clampLocation, strShtCount;
            clampLocation = "";
            strShtCount = "";
            // clamp_loca is an optional table. Its clamp values are joined with ", ", so rows A, B
            // and C give "A, B, C".
            if (ds.Tables["clamp_loca"] != null)
            {
                clampLocation = ds.Tables["clamp_loca"].Rows[0]["clamp"].ToString();

                for (int i = 1; i < ds.Tables["clamp_loca"].Rows.Count; ++i)
                {
                    clampLocation += ", " + ds.Tables["clamp_loca"].Rows[i]["clamp"].ToString();
                }
            }

            // Columns[name] is null for an absent column, so a sheet without no_shts leaves
            // strShtCount empty.
            if (dtNParams.Columns["no_shts"] != null)
            {
                strShtCount = dtNParams.Rows[0]["no_shts"].ToString();
            }


            // When both values exist, the clamp locations are shown and the sheet count is not.
            // The NUMBER OF SHEETS row appears only when there are no clamp values.
            if (!(clampLocation == "" && strShtCount == ""))
            {
                if ((lastLine += fontSize + fontInCellOffset) < pageHeight - pageBottom)
                {
                    if (clampLocation == "")
                    {
                        list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                    new string[] { "NUMBER OF SHEETS: ", dtNParams.Rows[0]["no_shts"].ToString(), "", "" }));
                    }
                    else
                    {
                        list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                    new string[] { "CLAMP LOCATIONS: ", clampLocation, "", "" }));
                    }
                }
                else
                {
                    pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize,
                                                    new TableParams(4, fontSize + fontInCellOffset, new uint[] { 100, 150, 100, 150 }),
                                                    strTitle, PDFLibrary.Align.LeftAlign, "T3", list.ToArray());
                    pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                    ++pageNum;
                    list.Clear();
                    if (clampLocation == "")
                    {
                        list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                    new string[] { "NUMBER OF SHEETS: ", dtNParams.Rows[0]["no_shts"].ToString(), "", "" }));
                    }
                    else
                    {
                        list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                    new string[] { "CLAMP LOCATIONS: ", clampLocation, "", "" }));
                    }
                    strTitle = "";
                    yOffset = pageTop;
                    lastLine = yOffset;
                }
            }


            // Estimated time;
            String estTime = "", strTitleEstimateTime = "ESTIMATED TIMES:";
            // est_time is optional; without it the row still appears, with an empty value cell.
            if (dtNParams.Columns.Contains("est_time"))
            {
                estTime = dtNParams.Rows[0]["est_time"].ToString();
            }

            if ((lastLine += fontSize + fontInCellOffset) < pageHeight - pageBottom)
            {
                list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                            new string[] { strTitleEstimateTime, estTime, "", "" }));
            }
            else
            {
                pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize,
                                                new TableParams(4, fontSize + fontInCellOffset, new uint[] { 100, 150, 100, 150 }),
                                                strTitle, PDFLibrary.Align.LeftAlign, "T3", list.ToArray());
                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                ++pageNum;
                list.Clear();
                list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                            new string[] { strTitleEstimateTime, estTime, "", "" }));
                strTitle = "";
                yOffset = pageTop;
                lastLine = yOffset;
            }


            // Draws the remaining layout rows. The cursor then advances by list.Count rows, so six
            // rows move it 72 points, followed by a 20-point gap.
            ttLines = pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize,
                                                    new TableParams(4, fontSize + fontInCellOffset, new uint[] { 100, 150, 100, 150 }),
                                                    strTitle, PDFLibrary.Align.LeftAlign, "T3", list.ToArray());

            yOffset += (uint)((fontSize + fontInCellOffset) * list.Count);
            list.Clear();
            yOffset += 20;


            if (yOffset > pageHeight - pageBottom)
            {
                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                ++pageNum;
                yOffset = pageTop;
            }


            // NEXT Page;
            aligns = new Align[] { Align.LeftAlign, Align.LeftAlign,
                                        Align.LeftAlign,    Align.LeftAlign };

            // Y_col fixes where the PART INFORMATION heading goes, while yOffset keeps moving as
            // rows of parts are added.
            uint Y_col = yOffset;
            string strTItle = "PART INFORMATION";
            // Sets the part block geometry. Each row holds two parts, each as a 120-point text
            // cell and an 80-point picture cell, so a row spans 400 points from xOffset.
            uint prt_img_width = 80, prt_img_height = 80,
                 prt_nfo_width = 120, prt_wh = 80;

            // Block height is the larger of seven text lines and the 80-point picture: with
            // 12-point rows it is max(84, 80) = 84. eachCellHeight is 84 / 7 = 12, the spacing of
            // the seven label lines.
            uint calHeight = Math.Max((fontSize + fontInCellOffset) * 7, prt_img_height);
            uint eachCellHeight = calHeight / 7;
            int maxCharCols = 15;
            int numPrt = 1;

            lastLine = yOffset;
            // A single placeholder row of two empty strings. It is passed as the table contents
            // for every row of parts, whose cell layout comes from TableParams.
            list.Add(new TextTableRow(true, fontSize, "T1", aligns, new string[] { "", "" }));

            pdfGenerator.AddText(pageNum, xOffset, Y_col, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize, strTItle, Align.LeftAlign, "T3");

            // Parts alternate between the left and right halves of a row. numPrt 1, 3, 5 open a
            // new row on the left; 2, 4, 6 fill the right and then move both cursors down by
            // calHeight.
            foreach (DataRow dr in ds.Tables["prt_info"].Rows)
            {
                // Every part field goes through GetColumnValue, so a part element lacking one of
                // these children prints an empty value.
                string strRONumber = GetColumnValue(ds.Tables["prt_info"].Columns, dr, "ro_number");
                string strWONumber = GetColumnValue(ds.Tables["prt_info"].Columns, dr, "wo_number");
                string strPrtEstTime = GetColumnValue(ds.Tables["prt_info"].Columns, dr, "prt_est_time");
                string strPrtName = GetColumnValue(ds.Tables["prt_info"].Columns, dr, "prt_name");
                string strCustomer = GetColumnValue(ds.Tables["prt_info"].Columns, dr, "customer");
                string strPrtImg = GetColumnValue(ds.Tables["prt_info"].Columns, dr, "pic_info");
                string strQuantity = GetColumnValue(ds.Tables["prt_info"].Columns, dr, "quantity");
                string strRevision = GetColumnValue(ds.Tables["prt_info"].Columns, dr, "prt_revision");


                if (numPrt % 2 == 1)
                {
                    // A new row of parts needs calHeight (84) below lastLine. If that would pass
                    // 752, which means lastLine above 668, the row starts at the top of a new
                    // page.
                    if ((lastLine + calHeight) > pageHeight - pageBottom)
                    {
                        pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                        ++pageNum;
                        yOffset = pageTop;
                        lastLine = yOffset;
                    }

                    // Draws the grid for the whole row, both halves, before either part's
                    // contents; the right half is filled on the next iteration.
                    pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize,
                        new TableParams(4, calHeight, new uint[] { prt_nfo_width, prt_wh, prt_nfo_width, prt_wh }),"", PDFLibrary.Align.LeftAlign, "T3", list.ToArray());

                    // Places the left part's picture at x = xOffset + 125 (165 with xOffset 40),
                    // which is 5 points inside the 80-point cell that starts at xOffset + 120. It
                    // is drawn 70 × 70 with y at lastLine + 75, 5 short of the 80-point picture
                    // height.
                    pdfGenerator.AddImage(pageNum, strPrtImg, xOffset + prt_nfo_width + 5, lastLine + prt_img_height - 5, prt_img_width - 10, prt_img_height - 10);

                    // The seven label lines sit at lastLine + k × eachCellHeight for k = 1 to 7
                    // (12 to 84 points down). They are 3 points in from the cell edge and two
                    // points smaller than the table font.
                    pdfGenerator.AddText(pageNum, xOffset + 3, lastLine + eachCellHeight, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize - 2,
                        GetString("Part Name: ", maxCharCols) + strPrtName, Align.LeftAlign, "T1");

                    pdfGenerator.AddText(pageNum, xOffset + 3, lastLine + 2 * eachCellHeight, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize - 2,
                        GetString("Customer: ", maxCharCols) + strCustomer, Align.LeftAlign, "T1");

                    pdfGenerator.AddText(pageNum, xOffset + 3, lastLine + 3 * eachCellHeight, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize - 2,
                        GetString("WO Number: ", maxCharCols) + strWONumber, Align.LeftAlign, "T1");

                    pdfGenerator.AddText(pageNum, xOffset + 3, lastLine + 4 * eachCellHeight, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize - 2,
                        GetString("Router Number: ", maxCharCols) + strRONumber, Align.LeftAlign, "T1");

                    pdfGenerator.AddText(pageNum, xOffset + 3, lastLine + 5 * eachCellHeight, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize - 2,
                        GetString("Quantity: ", maxCharCols) + strQuantity, Align.LeftAlign, "T1");

                    pdfGenerator.AddText(pageNum, xOffset + 3, lastLine + 6 * eachCellHeight, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize - 2,
                        GetString("Estimate Time: ", maxCharCols) + strPrtEstTime, Align.LeftAlign, "T1");

                    pdfGenerator.AddText(pageNum, xOffset + 3, lastLine + 7 * eachCellHeight, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize - 2,
                        GetString("Revision: ", maxCharCols) + strRevision, Align.LeftAlign, "T1");
                }
                else
                {
                    // The right-hand part starts after the left text and picture cells: 40 + 3 +
                    // 120 + 80 = 243 with xOffset 40. Its picture goes at 243 + 125 = 368, inside
                    // the cell spanning 360 to 440.
                    uint  X_Prt_Info = xOffset + 3 + prt_nfo_width + prt_wh;
                    pdfGenerator.AddImage(pageNum, strPrtImg, X_Prt_Info + prt_nfo_width + 5, lastLine + prt_img_height - 5, prt_img_width - 10, prt_img_height - 10);

                    pdfGenerator.AddText(pageNum, X_Prt_Info, lastLine + eachCellHeight, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize - 2,
                        GetString("Part Name: ", maxCharCols) + strPrtName, Align.LeftAlign, "T1");

                    pdfGenerator.AddText(pageNum, X_Prt_Info, lastLine + 2 * eachCellHeight, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize - 2,
                        GetString("Customer: ", maxCharCols) + strCustomer, Align.LeftAlign, "T1");

                    pdfGenerator.AddText(pageNum, X_Prt_Info, lastLine + 3 * eachCellHeight, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize - 2,
                        GetString("WO Number: ", maxCharCols) + strWONumber, Align.LeftAlign, "T1");

                    pdfGenerator.AddText(pageNum, X_Prt_Info, lastLine + 4 * eachCellHeight, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize - 2,
                        GetString("Router Number: ", maxCharCols) + strRONumber, Align.LeftAlign, "T1");

                    pdfGenerator.AddText(pageNum, X_Prt_Info, lastLine + 5 * eachCellHeight, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize - 2,
                        GetString("Quantity: ", maxCharCols) + strQuantity, Align.LeftAlign, "T1");

                    pdfGenerator.AddText(pageNum, X_Prt_Info, lastLine + 6 * eachCellHeight, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize - 2,
                        GetString("Estimate Time: ", maxCharCols) + strPrtEstTime, Align.LeftAlign, "T1");

                    pdfGenerator.AddText(pageNum, X_Prt_Info, lastLine + 7 * eachCellHeight, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize - 2,
                        GetString("Revision: ", maxCharCols) + strRevision, Align.LeftAlign, "T1");

                    // Only the right-hand part closes a row, so the cursors move once per pair of
                    // parts.
                    lastLine += calHeight;
                    yOffset += calHeight;
                }
                
                ++numPrt;
            }

            // numPrt ends one past the number of parts. An odd count leaves the last row half
            // filled and not yet advanced, so the advance is applied here. With three parts,
            // numPrt ends at 4, 3 % 2 is 1, and the two rows total 168 points.
            if ((numPrt - 1) % 2 == 1)
            {
                lastLine += calHeight;
                yOffset = yOffset + calHeight;
            }

            list.Clear();
            // NEXT PAGE;
            DataTable dtShts = ds.Tables["shts"];

            // PIC IMAGE;
           

            if (File.Exists(dtShts.Rows[0]["pic"].ToString()))
            {
                // The bitmap is opened only to read its pixel size and is disposed at once; the
                // generator receives the file path, not this object.
                Bitmap newImage = new Bitmap(dtShts.Rows[0]["pic"].ToString());
                uint imageWidth, imageHeight;
                imageWidth = (uint)(newImage.Width);
                imageHeight = (uint)newImage.Height;
                newImage.Dispose();

                // First cap: the width is at most two thirds of the page, 408 points, and the
                // height scales by the same factor. An 816 × 400 picture becomes 408 × 200, and
                // the next cap then takes it to 403 × 198.
                if (imageWidth > (uint)(pageWidth * 2.0 / 3))
                {
                    imageHeight =  (uint)(imageHeight * (2.0 / 3 * pageWidth / imageWidth));
                    imageWidth =  (uint)(2.0 / 3 * pageWidth);
                }

                // Second cap: the vertical size may not exceed a quarter of pageHeight (198 pt). For
                // example, 300 × 600 becomes 99 × 198.
                if (imageHeight > (uint)(pageHeight / 4.0))
                {
                    imageWidth = (uint)(imageWidth * (0.25 * pageHeight / imageHeight));
                    imageHeight = (uint)(0.25 * pageHeight);
                }

                // The cursor moves past the picture plus 20, and that new value is the y handed to
                // AddImage. On overflow the picture goes on a new page with y = pageTop +
                // imageHeight, which is 238 for a 198-point picture.
                yOffset += imageHeight + 20;

                if (yOffset > pageHeight - pageBottom)
                {
                    pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                    ++pageNum;
                    yOffset = pageTop + imageHeight;

                    pdfGenerator.AddImage(pageNum, dtShts.Rows[0]["pic"].ToString(),
                        xOffset, yOffset, imageWidth, imageHeight);
                } else
                {
                pdfGenerator.AddImage(pageNum, dtShts.Rows[0]["pic"].ToString(),
                    xOffset, yOffset, imageWidth, imageHeight);
                }

               
            }

            // TOOL TABLE;
            if (ds.Tables["tool_info"] != null)
            {
                // tool_info is optional. A sheet without it gets no tool table, only the final
                // 30-point gap.
                yOffset += 20;
                if (yOffset > pageHeight - pageBottom)
                {
                    pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                    ++pageNum;
                    yOffset = pageTop;
                }

                aligns = new Align[] { Align.LeftAlign, Align.LeftAlign, Align.LeftAlign, Align.LeftAlign, Align.LeftAlign };

                list.Clear();
                lastLine = yOffset;
                // The title line is counted as a row first, and then the header row needs one
                // more. With yOffset 700, lastLine becomes 712, and 724 < 752 keeps the header on
                // this page.
                strTitle = "TOOLS USED ON THE SHEET";
                lastLine += fontSize + fontInCellOffset;
                if ((lastLine + fontSize + fontInCellOffset) < pageHeight - pageBottom)
                {
                    list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                        new string[] { "STATION", "TYPE", "ANGLE", "SIZE", "COUNT" }));
                }
                else
                {
                    // Only the title and header are involved at this point, so the list is empty
                    // and nothing is flushed before the page break.
                    pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                    ++pageNum;
                    list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                        new string[] { "STATION", "TYPE", "ANGLE", "SIZE", "COUNT" }));
                    yOffset = pageTop;
                    lastLine = yOffset;
                }

                // Each tool row advances lastLine by 12 first. A row whose bottom would reach 752
                // flushes the gathered rows, adds a page, and restarts the list with this row
                // under an empty title.
                foreach (DataRow dr in ds.Tables["tool_info"].Rows)
                {
                    lastLine += fontSize + fontInCellOffset;
                    if (lastLine < pageHeight - pageBottom)
                    {
                        string strToolAngle;

                        // Indexing a DataRow by a column its table lacks throws, so a tool_info
                        // table without tool_angle falls back to an empty angle. The overflow
                        // branch reaches the same result through Columns.Contains.
                        try
                        {
                            strToolAngle = dr["tool_angle"].ToString();
                        } catch (Exception)
                        {
                            strToolAngle = "";
                        }
                        list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                        new string[] { dr["station"].ToString(),
                                                       dr["tool_type"].ToString(),
                                                       strToolAngle,
                                                       dr["tool_size"].ToString(),
                                                       dr["tool_count"].ToString()}));
                    }
                    else
                    {
                        // Widths 40, 110, 190, 120 and 40 total 500, the same span as the other
                        // tables.
                        pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize,
                                                new TableParams(5, fontSize + fontInCellOffset, new uint[] { 40, 110, 190, 120, 40 }),
                                                strTitle, PDFLibrary.Align.LeftAlign, "T1", list.ToArray());
                        pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                        ++pageNum;
                        list.Clear();
                        list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                        new string[] { dr["station"].ToString(),
                                                       dr["tool_type"].ToString(),
                                                       dr.Table.Columns.Contains("tool_angle") ? dr["tool_angle"].ToString() : "",
                                                       dr["tool_size"].ToString(),
                                                       dr["tool_count"].ToString()}));
                        strTitle = "";
                        yOffset = pageTop;
                        lastLine = yOffset;
                    }
                }

                // Draws the last or only piece of the tool table. The cursor then advances by
                // list.Count rows, which include the header row when no break occurred.
                pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize,
                                        new TableParams(5, fontSize + fontInCellOffset, new uint[] { 40, 110, 190, 120, 40 }),
                                        strTitle, PDFLibrary.Align.LeftAlign, "T3", list.ToArray());
                yOffset += (uint)((fontSize + fontInCellOffset) * list.Count);
                list.Clear();
            }

            // A 30-point gap separates this sheet from whatever the caller draws next, such as the
            // following sheet in a job.
            yOffset += 30;

            if (ds != null)
            {
                ds.Dispose();
            }

            return true;
        }


        /// <summary>
        /// Makes a PDF next to a single sheet XML. The output path is the input with its last four
        /// characters, the .xml checked here, replaced by .pdf, so sheet.xml becomes sheet.pdf. The
        /// extension test upper-cases the path, so .xml, .XML and .Xml all pass. The sheet writer
        /// runs with shtNum 0, then OutputPDF writes the file, and a failure at either step returns
        /// false.
        /// </summary>
        static bool MakePDFFromSingleFWXML(string xmlFilePath, bool popMSG)
        {
            if (!File.Exists(xmlFilePath))
            {
                if (popMSG) System.Windows.Forms.MessageBox.Show(xmlFilePath + " does not exist.");
                return false;
            }
            else if (!xmlFilePath.ToUpper().EndsWith(".XML"))
            {
                if (popMSG) System.Windows.Forms.MessageBox.Show(xmlFilePath + " is not an XML file.");
                return false;
            }

            string pdfFilePath = xmlFilePath.Substring(0, xmlFilePath.Length - 4);
            PDFGenerator pdfGenerator = new PDFGenerator(pdfFilePath + ".pdf");

            // US Letter in points with 40-point margins. Rows are fontSize + fontInCellOffset = 12
            // points high, and breaks happen once the cursor passes 792 - 40 = 752.
            uint width = 612, height = 792;
            uint topOffset = 40, bottomOffset = 40, xOffset = 40;
            uint fontSize = 7, fontInCellOffset = 5;

            // Both start at 40: the vertical cursor at topOffset and the left edge at xOffset.
            uint yCurrentOffset = topOffset, xCurrentOffset = xOffset;
            int pageNum = 1;

            if (!MakePDFFromFWXMLBase(ref pdfGenerator, xmlFilePath, 0, ref pageNum, width, height, topOffset, bottomOffset, fontSize, fontInCellOffset, ref yCurrentOffset, ref xCurrentOffset, popMSG))
            {
                if (popMSG) System.Windows.Forms.MessageBox.Show("Single Sheet - Call FWXMLBase failed.");
                return false;
            }

            if (!pdfGenerator.OutputPDF())
            {
                if (popMSG) System.Windows.Forms.MessageBox.Show("Call OutputPDF failed.");
                return false;
            }

            return true;
        }


        /// <summary>
        /// Builds one PDF for a job. The job header comes from mainXMLFilePath, then every sheet
        /// XML follows in order, numbered from 1, all sharing one generator, page counter and
        /// cursor. All sheet paths are validated before any output starts, and the first failing
        /// sheet ends the call with false. The PDF is named after the main XML.
        /// </summary>
        static bool MakePDFFromMultipleFWXML(string mainXMLFilePath, string[] xmlFilePaths, bool popMSG)
        {
            if (xmlFilePaths.Length == 0)
            {
                if (popMSG) System.Windows.Forms.MessageBox.Show("No single sheet XML files.");
                return false;
            }

            // Every path must exist and end in .xml in any letter case. The first one that does
            // not stops the call before a generator is made.
            foreach (string filePath in xmlFilePaths)
            {
                if (!File.Exists(filePath))
                {
                    if (popMSG) System.Windows.Forms.MessageBox.Show(filePath + " does not exist.");
                    return false;
                } else if (!filePath.ToUpper().EndsWith(".XML"))
                {
                    if (popMSG) System.Windows.Forms.MessageBox.Show(filePath + " is not an XML file.");
                    return false;
                }
            }

            // Make PDF File;
            string pdfFilePath = mainXMLFilePath.Substring(0, mainXMLFilePath.Length - 4);
            // The main path loses its last four characters, so it is expected to end in a
            // four-character extension such as .xml; job.xml gives job.pdf.
            PDFGenerator pdfGenerator = new PDFGenerator(pdfFilePath + ".pdf");

            uint width = 612, height = 792;
            uint topOffset = 40, bottomOffset = 40, xOffset = 40;
            uint fontSize = 7, fontInCellOffset = 5;

            uint yCurrentOffset = topOffset, xCurrentOffset = xOffset;
            int pageNum = 1;

            // Runs first so its table sits at the top of page 1. It returns false only for a null
            // generator, which cannot occur with the generator just created.
            MakePDFFromFWJOBXML(ref pdfGenerator, mainXMLFilePath, ref pageNum, width, height, topOffset, bottomOffset,
                             fontSize, fontInCellOffset, ref yCurrentOffset, ref xCurrentOffset, popMSG);

            // Sheet numbers are i + 1, so the headings read SHEET 1, SHEET 2, …. The cursor left
            // by one sheet is where the next sheet begins.
            for (int i = 0; i < xmlFilePaths.Length; ++i)
            {
                if (!MakePDFFromFWXMLBase(ref pdfGenerator, xmlFilePaths[i], i + 1, ref pageNum, width, height, topOffset, bottomOffset,
                                         fontSize, fontInCellOffset, ref yCurrentOffset, ref xCurrentOffset, popMSG))
                {
                    return false;
                }
            }

            // OutputPDF runs only after every sheet has succeeded. A failure here returns false
            // without a message, unlike the single-sheet path.
            if (!pdfGenerator.OutputPDF())
            {
                return false;
            }
            
            return true;
        }


        /// <summary>
        /// Removes the report inputs: the pictures listed in the main XML, the main XML itself,
        /// then each sheet XML. When sheet paths are given, the sheet pictures come from the
        /// sht_info table; otherwise the picture comes from row 0 of shts. The main file is read
        /// fully into the DataSet before it is deleted. Sheet XMLs are removed even when the main
        /// file is already gone.
        /// </summary>
        static void DeleteXMLJPGFiles(string xmlFileName, string[] shtXMLFilePath)
        {
            if (File.Exists(xmlFileName))
            {
                DataSet ds = new DataSet();
                ds.ReadXml(xmlFileName);

                // Every pics row names a part picture; only paths that still exist are deleted.
                foreach (DataRow dr in ds.Tables["pics"].Rows)
                {
                    if (File.Exists(dr["pic_info"].ToString()))
                    {
                        File.Delete(dr["pic_info"].ToString());
                    }
                }

                if (shtXMLFilePath.Length > 0)
                {
                    foreach (DataRow dr in ds.Tables["sht_info"].Rows)
                    {
                        if (File.Exists(dr["pic"].ToString()))
                        {
                            File.Delete(dr["pic"].ToString());
                        }
                    }
                }
                else if (File.Exists(ds.Tables["shts"].Rows[0]["pic"].ToString()))
                {
                    File.Delete(ds.Tables["shts"].Rows[0]["pic"].ToString());
                }
                

                // The main XML is deleted after its picture lists have been read from the DataSet.
                File.Delete(xmlFileName);

                if (ds != null)
                {
                    ds.Dispose();
                }
            }

            // Runs whether or not the main XML existed; sheet files that are already missing are
            // skipped.
            foreach (string filePath in shtXMLFilePath)
            {
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }
            }
        }

        /// <summary>
        /// Public entry for report XML. A non-empty list from IsMultipleReportXML selects the job
        /// layout, and an empty one the single-sheet layout. Input files are deleted only when
        /// deleteFiles is set and the PDF was produced; on failure they stay and the result is
        /// false. popMSG controls whether problems are shown in message boxes.
        /// </summary>
        public static bool MakePDFFromFWXML(string xmlFileName, bool deleteFiles, bool popMSG)
        {
            if (!File.Exists(xmlFileName))
            {
                if (popMSG) MessageBox.Show(xmlFileName + " does not exist.");
                return false;
            }

            // The result both selects the layout and is passed to DeleteXMLJPGFiles to choose
            // which pictures to remove.
            string[] shtXMLFilePath = IsMultipleReportXML(xmlFileName);
            bool succeeded = true;

            if (shtXMLFilePath.Length > 0)
            {
                if (MakePDFFromMultipleFWXML(xmlFileName, shtXMLFilePath, popMSG))
                {
                    if (deleteFiles)
                    {
                        DeleteXMLJPGFiles(xmlFileName, shtXMLFilePath);
                    }
                    succeeded = true;
                }
                else
                {
                    succeeded = false;
                }
            }
            else if (MakePDFFromSingleFWXML(xmlFileName, popMSG))
            {
                if (deleteFiles)
                {
                    // shtXMLFilePath is empty on this path, so deletion takes the picture from row
                    // 0 of shts instead of the sht_info pictures.
                    DeleteXMLJPGFiles(xmlFileName, shtXMLFilePath);
                }
                succeeded = true;
            } else
            {
                succeeded = false;
            }

            return succeeded;
        }


        /// <summary>
        /// Returns the inner text of the first child element with the given name, or strDefault
        /// when there is none. "./name" is a relative XPath, so only direct children of xmlNode are
        /// searched. The name goes into the XPath as is and must be a valid element name.
        /// </summary>
        static string GetChildNodeText(XmlNode xmlNode, string strChildName, string strDefault)
        {
            string strPath = string.Format("./{0}", strChildName);
            XmlNode xmlSubNode = xmlNode.SelectSingleNode(strPath);

            if (xmlSubNode == null)
            {
                return strDefault;
            } 

            return xmlSubNode.InnerText;
        }

        /// <summary>
        /// Same lookup with an empty-string default; the part fields use it so a missing child
        /// prints an empty value.
        /// </summary>
        static string GetChildNodeText(XmlNode xmlNode, string strChildName)
        {
            string strPath = string.Format("./{0}", strChildName);
            XmlNode xmlSubNode = xmlNode.SelectSingleNode(strPath);

            if (xmlSubNode == null)
            {
                return "";
            }

            return xmlSubNode.InnerText;
        }

        /// <summary>
        /// Returns the label as passed, so "Part Name: " is joined directly to its value.
        /// </summary>
        static string GetString(string strValue, int length)
        {
            return strValue;
        }

        /// <summary>
        /// Renders a whole nest job from one XML document read with XPath. It draws a job header
        /// with NESTING PARAMETERS, then, for each shts/sht_info element, a heading, an optional
        /// barcode picture, PARAMETERS and LAYOUT INFORMATION tables, a two-per-row part grid, the
        /// sheet picture and an optional tool table. Picture file names are resolved against the
        /// XML file's folder. It follows MakePDFFromFWXMLBase's page-break and cursor rules, with
        /// part blocks of six lines. It returns false for a null generator or a load failure.
        /// </summary>
        static bool MakeNestJob(string xmlFilePath, ref PDFLibrary.PDFGenerator pdfGenerator, ref int pageNum, uint pageWidth, uint pageHeight, uint pageTop, uint pageBottom, uint fontSize, uint fontInCellOffset, ref uint yOffset, ref uint xOffset, bool popMSG)
        {
            if (pdfGenerator == null)
            {
                if (popMSG) System.Windows.Forms.MessageBox.Show("No pdfGenerator.");
                return false;
            }

            if (pdfGenerator.PageCount() <= 0)
            {
                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
            }

            XmlDocument xmlDoc = new XmlDocument();
            // With no resolver, external resources that the XML refers to, such as an external
            // DTD, are not fetched while loading.
            xmlDoc.XmlResolver = null;

            // A file that is missing or not well formed is reported when popMSG is set, and ends
            // the call with false before any text is drawn.
            try
            {
                xmlDoc.Load(xmlFilePath);
            } catch (Exception ex)
            {
                if (popMSG)
                {
                    MessageBox.Show(ex.Message);
                }
                return false;
            }
            

            // Gives the folder of the XML including its trailing backslash, so dir\job.xml gives
            // dir\. With no backslash, LastIndexOf is -1 and the prefix is empty, so picture names
            // are used as written.
            string strPath = xmlFilePath.Substring(0,  xmlFilePath.LastIndexOf('\\') + 1);
            
            XmlElement xmlRoot = xmlDoc.DocumentElement;

            // job_name must be a direct child of the root. Its text heads the report at the
            // incoming yOffset, with no extra gap first.
            XmlNode xmlNodeJobName = xmlRoot.SelectSingleNode(@"./job_name");

            List<TextTableRow> list = new List<TextTableRow>() { };

            pdfGenerator.AddText(pageNum, pageWidth / 2, yOffset, System.Drawing.Color.White, System.Drawing.Color.Black, 12,
                                    "NEST JOB NAME: " + xmlNodeJobName.InnerText, PDFLibrary.Align.CenterAlign, "T3");
            yOffset += 20;

            Align[] aligns = { Align.LeftAlign, Align.LeftAlign };


            XmlNode xmlNode = xmlRoot.SelectSingleNode(@"./n_params");
            string strTitle = @"NESTING PARAMETERS";

            // n_params children are matched by name in document order, so the table rows follow
            // the XML order. Children with other names are skipped, and a missing one simply has
            // no row.
            foreach (XmlNode tmpNode in xmlNode.ChildNodes)
            {
                if (@"units" == tmpNode.Name)
                {
                    list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                        new string[] { "UNIT: ", tmpNode.InnerText }));
                } else if (@"total_shts" == tmpNode.Name)
                {
                    list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                        new string[] { "TOTAL SHEETS: ", tmpNode.InnerText }));
                } else if (@"dis_bet_prts" == tmpNode.Name)
                {
                    list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                    new string[] { "DISTANCE BETWEEN PARTS: ", tmpNode.InnerText }));
                } else if (@"conn_dis" ==  tmpNode.Name)
                {
                    list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                        new string[] { "CONNECTING DISTANCE:", tmpNode.InnerText }));
                }
            }
            string strTotalParts = @"";
            // Every total_prts under n_params/prts_total adds its text and a space, so values 4
            // and 9 give "4 9 ".
            XmlNodeList contextList = xmlRoot.SelectNodes(@"./n_params/prts_total/total_prts");
            foreach (XmlNode pitemNode in contextList)
            {
                strTotalParts = strTotalParts + pitemNode.InnerText + " ";
            }
            list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                        new string[] { "TOTAL PARTS:", strTotalParts }));

            uint ttLines = pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize,
                                                    new TableParams(2, fontSize + fontInCellOffset, new uint[] { 150, 350 }),
                                                    strTitle, PDFLibrary.Align.LeftAlign, "T3", list.ToArray());
            yOffset += (fontSize + fontInCellOffset) * ttLines;
            yOffset += 30;

            if (list.Count > 0) list.Clear();

            // nNum numbers the sheets from 1 in document order. xmlValue is reused for each
            // optional lookup inside the loop.
            XmlNodeList xmlShtInfos = xmlRoot.SelectNodes(@"./shts/sht_info");
            int nNum = 0;
            XmlNode xmlValue = null;
            foreach (XmlNode xmlShtInfo in xmlShtInfos)
            {
                ++nNum;
                // Leaves a 20-point gap before each sheet heading. Past 752 the heading moves to a
                // new page at pageTop + 20.
                yOffset += 20;

                if (yOffset > pageHeight - pageBottom)
                {
                    pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                    ++pageNum;
                    yOffset = pageTop + 20;
                }

                // sht_name must exist under the sheet: SelectSingleNode gives null for a missing
                // element, and reading InnerText then throws.
                pdfGenerator.AddText(pageNum, pageWidth / 2, yOffset, System.Drawing.Color.White, System.Drawing.Color.Black, 10,
                                            @"SHEET " + nNum.ToString() + " : " + xmlShtInfo.SelectSingleNode(@"./sht_name").InnerText, PDFLibrary.Align.CenterAlign, "T3");


                xmlValue = xmlShtInfo.SelectSingleNode(@"./sht_barcode");
                // The barcode picture is optional: it is drawn only when the element exists and
                // the file is found in the XML's folder. It is sized like the sheet picture, at
                // most 408 wide and 198 high.
                if (xmlValue != null && File.Exists(strPath + xmlValue.InnerText))
                {
                    // Opened only to read the pixel size, then disposed; the generator receives
                    // the path.
                    Bitmap newImage = new Bitmap(strPath + xmlValue.InnerText);
                    uint imageWidth, imageHeight;
                    imageWidth = (uint)(newImage.Width);
                    imageHeight = (uint)newImage.Height;
                    newImage.Dispose();

                    if (imageWidth > (uint)(pageWidth * 2.0 / 3))
                    {
                        imageHeight = (uint)(imageHeight * (2.0 / 3 * pageWidth / imageWidth));
                        imageWidth = (uint)(2.0 / 3 * pageWidth);
                    }

                    if (imageHeight > (uint)(pageHeight / 4.0))
                    {
                        imageWidth = (uint)(imageWidth * (0.25 * pageHeight / imageHeight));
                        imageHeight = (uint)(0.25 * pageHeight);
                    }

                    // The same cursor rule as the sheet picture applies: the y handed to AddImage
                    // is the advanced cursor, or pageTop + imageHeight after a break.
                    yOffset += imageHeight + 20;

                    if (yOffset > pageHeight - pageBottom)
                    {
                        pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                        ++pageNum;
                        yOffset = pageTop + imageHeight;

                        pdfGenerator.AddImage(pageNum, strPath + xmlValue.InnerText,
                            xOffset, yOffset, imageWidth, imageHeight);
                    }
                    else
                    {
                        pdfGenerator.AddImage(pageNum, strPath + xmlValue.InnerText,
                            xOffset, yOffset, imageWidth, imageHeight);
                    }
                }

                // Adds 20 more points before the PARAMETERS table, with the usual break check.
                yOffset += 20;
                if (yOffset > pageHeight - pageBottom)
                {
                    pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                    ++pageNum;
                    yOffset = pageTop;
                }

                aligns = new Align[] { Align.LeftAlign, Align.LeftAlign };

                uint lastLine;
                strTitle = "PARAMETERS";
                uint ttLInes = 0;
                lastLine = yOffset;
                // UNIT comes from the job-level n_params, so every sheet shows the same unit. The
                // other three rows read the sheet's own sht_name, prog and mac.
                xmlValue = xmlRoot.SelectSingleNode(@"./n_params/units");
                // Same room test as the sheet writer: a row is added while lastLine + 24 < 752,
                // that is, with lastLine below 728. Otherwise the gathered rows are flushed and
                // the list restarts on a new page.
                if (lastLine + fontSize * 2 + fontInCellOffset * 2 < pageHeight - pageBottom)
                {
                    list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                        new string[] { "UNIT: ", xmlValue.InnerText }));
                    lastLine += fontSize + fontInCellOffset;
                }
                else
                {
                    ttLInes = pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize,
                                                            new TableParams(2, fontSize + fontInCellOffset, new uint[] { 100, 400 }),
                                                            strTitle, PDFLibrary.Align.LeftAlign, "T3", list.ToArray());
                    pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                    ++pageNum;
                    list.Clear();
                    list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                            new string[] { "UNIT: ", xmlValue.InnerText }));
                    strTitle = "";
                    yOffset = pageTop;
                    lastLine = yOffset;
                }


                xmlValue = xmlShtInfo.SelectSingleNode(@"./sht_name");
                if (lastLine + fontSize * 2 + fontInCellOffset * 2 < pageHeight - pageBottom)
                {
                    list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                            new string[] { "SHEET FILE PATH: ", xmlValue.InnerText }));
                    lastLine += fontSize + fontInCellOffset;
                }
                else
                {
                    ttLInes += pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize,
                                                            new TableParams(2, fontSize + fontInCellOffset, new uint[] { 100, 400 }),
                                                            strTitle, PDFLibrary.Align.LeftAlign, "T3", list.ToArray());
                    pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                    ++pageNum;
                    list.Clear();
                    list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                            new string[] { "SHEET FILE PATH: ", xmlValue.InnerText }));
                    strTitle = "";
                    yOffset = pageTop;
                    lastLine = yOffset;
                }


                xmlValue = xmlShtInfo.SelectSingleNode(@"./prog");
                if (lastLine + fontSize * 2 + fontInCellOffset * 2 < pageHeight - pageBottom)
                {
                    list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                            new string[] { "PROGRAM: ", xmlValue.InnerText }));
                    lastLine += fontSize + fontInCellOffset;
                }
                else
                {
                    pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize,
                                                            new TableParams(2, fontSize + fontInCellOffset, new uint[] { 100, 400 }),
                                                            strTitle, PDFLibrary.Align.LeftAlign, "T3", list.ToArray());
                    pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                    ++pageNum;
                    list.Clear();
                    list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                            new string[] { "PROGRAM: ", xmlValue.InnerText }));
                    strTitle = "";
                    yOffset = pageTop;
                    lastLine = yOffset;
                }

                xmlValue = xmlShtInfo.SelectSingleNode(@"./mac");
                if (lastLine + fontSize * 2 + fontInCellOffset * 2 < pageHeight - pageBottom)
                {
                    list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                            new string[] { "MACHINE: ", xmlValue.InnerText }));
                    lastLine += fontSize + fontInCellOffset;
                }
                else
                {
                    pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize,
                                                            new TableParams(2, fontSize + fontInCellOffset, new uint[] { 100, 400 }),
                                                            strTitle, PDFLibrary.Align.LeftAlign, "T3", list.ToArray());
                    pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                    ++pageNum;
                    list.Clear();
                    list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                            new string[] { "MACHINE: ", xmlValue.InnerText }));
                    strTitle = "";
                    yOffset = pageTop;
                    lastLine = yOffset;
                }


                // ttLInes adds this table's count to those of any flushes at the UNIT and SHEET
                // FILE PATH rows. The cursor moves 12 points per counted line, plus 20.
                ttLInes += pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize,
                                                            new TableParams(2, fontSize + fontInCellOffset, new uint[] { 100, 400 }),
                                                            strTitle, PDFLibrary.Align.LeftAlign, "T3", list.ToArray());
                yOffset += (fontSize + fontInCellOffset) * ttLInes;
                list.Clear();
                yOffset += 20;

                // Next Page
                if (yOffset > pageHeight - pageBottom)
                {
                    pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                    ++pageNum;
                    yOffset = pageTop;
                }

                aligns = new Align[] { Align.LeftAlign, Align.LeftAlign, Align.LeftAlign, Align.LeftAlign };

                lastLine = yOffset;
                strTitle = "LAYOUT INFORMATION";
                // Layout rows use the one-row test, advancing lastLine before comparing. sht_size,
                // sht_util, mat_group, mat_type, sht_area, total_prt_area, thickness and cut_area
                // must all exist under the sheet.
                if ((lastLine += fontSize + fontInCellOffset) < pageHeight - pageBottom)
                {
                    list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                            new string[] { "SHEET SIZE: ", xmlShtInfo.SelectSingleNode(@"./sht_size").InnerText, 
                                                            "SHEET UTILIZATION: ", xmlShtInfo.SelectSingleNode(@"./sht_util").InnerText }));
                }
                else
                {
                    pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize,
                                                    new TableParams(4, fontSize + fontInCellOffset, new uint[] { 100, 150, 100, 150 }),
                                                    strTitle, PDFLibrary.Align.LeftAlign, "T3", list.ToArray());
                    pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                    ++pageNum;
                    list.Clear();
                    list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                            new string[] { "SHEET SIZE: ", xmlShtInfo.SelectSingleNode(@"./sht_size").InnerText,
                                                            "SHEET UTILIZATION: ", xmlShtInfo.SelectSingleNode(@"./sht_util").InnerText }));
                    strTitle = "";
                    yOffset = pageTop;
                    lastLine = yOffset;
                }


                if ((lastLine += fontSize + fontInCellOffset) < pageHeight - pageBottom)
                {
                    list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                        new string[] { "MATERIAL GROUP: ", xmlShtInfo.SelectSingleNode(@"./mat_group").InnerText,
                                                        "MATERIAL TYPE: ", xmlShtInfo.SelectSingleNode(@"./mat_type").InnerText }));
                }
                else
                {
                    pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize,
                                                    new TableParams(4, fontSize + fontInCellOffset, new uint[] { 100, 150, 100, 150 }),
                                                    strTitle, PDFLibrary.Align.LeftAlign, "T3", list.ToArray());
                    pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                    ++pageNum;
                    list.Clear();
                    list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                        new string[] { "MATERIAL GROUP: ", xmlShtInfo.SelectSingleNode(@"./mat_group").InnerText,
                                                        "MATERIAL TYPE: ", xmlShtInfo.SelectSingleNode(@"./mat_type").InnerText }));
                    strTitle = "";
                    yOffset = pageTop;
                    lastLine = yOffset;
                }


                if ((lastLine += fontSize + fontInCellOffset) < pageHeight - pageBottom)
                {
                    list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                        new string[] { "SHEET AREA: ", xmlShtInfo.SelectSingleNode(@"./sht_area").InnerText,
                                                        "TOTAL PART AREA: ", xmlShtInfo.SelectSingleNode(@"./total_prt_area").InnerText }));
                }
                else
                {
                    pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize,
                                                    new TableParams(4, fontSize + fontInCellOffset, new uint[] { 100, 150, 100, 150 }),
                                                    strTitle, PDFLibrary.Align.LeftAlign, "T3", list.ToArray());
                    pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                    ++pageNum;
                    list.Clear();
                    list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                        new string[] { "SHEET AREA: ", xmlShtInfo.SelectSingleNode(@"./sht_area").InnerText,
                                                        "TOTAL PART AREA: ", xmlShtInfo.SelectSingleNode(@"./total_prt_area").InnerText }));
                    strTitle = "";
                    yOffset = pageTop;
                    lastLine = yOffset;
                }


                if ((lastLine += fontSize + fontInCellOffset) < pageHeight - pageBottom)
                {
                    list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                        new string[]  { "THICKNESS: ", xmlShtInfo.SelectSingleNode(@"./thickness").InnerText, 
                                                        "CUT AREA: ", xmlShtInfo.SelectSingleNode(@"./cut_area").InnerText }));
                }
                else
                {
                    pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize,
                                                    new TableParams(4, fontSize + fontInCellOffset, new uint[] { 100, 150, 100, 150 }),
                                                    strTitle, PDFLibrary.Align.LeftAlign, "T3", list.ToArray());
                    pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                    ++pageNum;
                    list.Clear();
                    list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                        new string[] { "THICKNESS: ", xmlShtInfo.SelectSingleNode(@"./thickness").InnerText, 
                                                        "CUT AREA: ", xmlShtInfo.SelectSingleNode(@"./cut_area").InnerText }));
                    strTitle = "";
                    yOffset = pageTop;
                    lastLine = yOffset;
                }

                string clampLocation, strShtCount;
                clampLocation = "";
                strShtCount = "";
                // Clamp values under clamp_loca are joined with ", "; with none, the CLAMP
                // LOCATIONS cell is empty.
                XmlNodeList xmlClamps = xmlShtInfo.SelectNodes(@"./clamp_loca/clamp");
                if (xmlClamps != null && xmlClamps.Count > 0)
                {
                    clampLocation = xmlClamps[0].InnerText;

                    for (int i = 1; i < xmlClamps.Count; ++i)
                    {
                        clampLocation += ", " + xmlClamps[i].InnerText;
                    }
                }

                xmlValue = xmlShtInfo.SelectSingleNode(@"./no_shts");
                if (xmlValue != null)
                {
                    strShtCount = xmlValue.InnerText;
                }


                // Unlike the sheet writer, this row is always present and shows the sheet count
                // and clamp locations side by side, either cell possibly empty.
                if ((lastLine += fontSize + fontInCellOffset) < pageHeight - pageBottom)
                {
                    
                        list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                    new string[] { "NUMBER OF SHEETS: ", strShtCount,
                                                   "CLAMP LOCATIONS: ", clampLocation }));
                }
                else
                {
                    pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize,
                                                    new TableParams(4, fontSize + fontInCellOffset, new uint[] { 100, 150, 100, 150 }),
                                                    strTitle, PDFLibrary.Align.LeftAlign, "T3", list.ToArray());
                    pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                    ++pageNum;
                    list.Clear();
                    list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                    new string[] { "NUMBER OF SHEETS: ", strShtCount,
                                                "CLAMP LOCATIONS: ", clampLocation }));
                    strTitle = "";
                    yOffset = pageTop;
                    lastLine = yOffset;
                }


                // Estimated time;
                XmlNode xmlEstimateTime = xmlShtInfo;
                // est_time is optional through GetChildNodeText's default, which leaves the value
                // cell empty when the element is absent.
                if ((lastLine += fontSize + fontInCellOffset) < pageHeight - pageBottom)
                {
                    list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                new string[] { "ESTIMATED TIME: ", GetChildNodeText(xmlEstimateTime, @"est_time", ""), "", "" }));
                }
                else
                {
                    pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize,
                                                    new TableParams(4, fontSize + fontInCellOffset, new uint[] { 100, 150, 100, 150 }),
                                                    strTitle, PDFLibrary.Align.LeftAlign, "T3", list.ToArray());
                    pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                    ++pageNum;
                    list.Clear();
                    list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                new string[] { "ESTIMATED TIMES: ", GetChildNodeText(xmlEstimateTime, @"est_time", ""), "", "" }));
                    strTitle = "";
                    yOffset = pageTop;
                    lastLine = yOffset;
                }


                pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize,
                                                        new TableParams(4, fontSize + fontInCellOffset, new uint[] { 100, 150, 100, 150 }),
                                                        strTitle, PDFLibrary.Align.LeftAlign, "T3", list.ToArray());

                // Advances by list.Count rows: six rows with no break move the cursor 72 points,
                // then 20 more.
                yOffset += (uint)((fontSize + fontInCellOffset) * list.Count);
                list.Clear();
                yOffset += 20;


                if (yOffset > pageHeight - pageBottom)
                {
                    pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                    ++pageNum;
                    yOffset = pageTop;
                }

                // PART INFORMATION

                aligns = new Align[] { Align.LeftAlign, Align.LeftAlign,
                                            Align.LeftAlign,    Align.LeftAlign };

                uint Y_col = yOffset;
                string strTItle = "PART INFORMATION";
                uint prt_img_width = 80, prt_img_height = 80,
                     prt_nfo_width = 120, prt_wh = 80;

                uint calHeight = Math.Max((fontSize + fontInCellOffset) * 6, prt_img_height);
                uint eachCellHeight = calHeight / 6;
                int maxCharCols = 15;
                int numPrt = 1;

                lastLine = yOffset;
                list.Add(new TextTableRow(true, fontSize, "T1", aligns, new string[] { "", "" }));

                pdfGenerator.AddText(pageNum, xOffset, Y_col, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize, strTItle, Align.LeftAlign, "T3");

                // Takes only this sheet's parts, in document order. The left/right pairing and
                // page checks match the sheet writer, with calHeight 80.
                XmlNodeList xmlPrts = xmlShtInfo.SelectNodes(@"./prts/prt_info");
                foreach (XmlNode xmlPrtInfo in xmlPrts)
                {
                    // The part picture path is the XML folder plus pic_info; with pic_info
                    // missing, it is just the folder.
                    string strPrtImg = strPath + GetChildNodeText(xmlPrtInfo, "pic_info");

                    if (numPrt % 2 == 1)
                    {
                        // A new row needs 80 points: if lastLine + 80 passes 752, the row moves to
                        // a new page.
                        if ((lastLine + calHeight) > pageHeight - pageBottom)
                        {
                            pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                            ++pageNum;
                            yOffset = pageTop;
                            lastLine = yOffset;
                        }

                        pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize,
                            new TableParams(4, calHeight, new uint[] { prt_nfo_width, prt_wh, prt_nfo_width, prt_wh }), "", PDFLibrary.Align.LeftAlign, "T3", list.ToArray());

                        pdfGenerator.AddImage(pageNum, strPrtImg, xOffset + prt_nfo_width + 5, lastLine + prt_img_height - 5, prt_img_width - 10, prt_img_height - 10);

                        pdfGenerator.AddText(pageNum, xOffset + 3, lastLine + eachCellHeight, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize - 2,
                            GetString("Part Name: ", maxCharCols) + GetChildNodeText(xmlPrtInfo, "prt_name"), Align.LeftAlign, "T1");

                        pdfGenerator.AddText(pageNum, xOffset + 3, lastLine + 2 * eachCellHeight, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize - 2,
                            GetString("Customer: ", maxCharCols) + GetChildNodeText(xmlPrtInfo, "customer"), Align.LeftAlign, "T1");

                        pdfGenerator.AddText(pageNum, xOffset + 3, lastLine + 3 * eachCellHeight, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize - 2,
                            GetString("WO Number: ", maxCharCols) + GetChildNodeText(xmlPrtInfo, "wo_number"), Align.LeftAlign, "T1");

                        pdfGenerator.AddText(pageNum, xOffset + 3, lastLine + 4 * eachCellHeight, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize - 2,
                            GetString("Router Number: ", maxCharCols) + GetChildNodeText(xmlPrtInfo, "ro_number"), Align.LeftAlign, "T1");

                        pdfGenerator.AddText(pageNum, xOffset + 3, lastLine + 5 * eachCellHeight, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize - 2,
                            GetString("Quantity: ", maxCharCols) + GetChildNodeText(xmlPrtInfo, "quantity"), Align.LeftAlign, "T1");

                        pdfGenerator.AddText(pageNum, xOffset + 3, lastLine + 6 * eachCellHeight, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize - 2,
                            GetString("Estimate Time: ", maxCharCols) + GetChildNodeText(xmlPrtInfo, "prt_est_time"), Align.LeftAlign, "T1");
                    }
                    else
                    {
                        // Same right-half positions as the sheet writer: 243 for the text and 368
                        // for the picture when xOffset is 40.
                        uint X_Prt_Info = xOffset + 3 + prt_nfo_width + prt_wh;
                        pdfGenerator.AddImage(pageNum, strPrtImg, X_Prt_Info + prt_nfo_width + 5, lastLine + prt_img_height - 5, prt_img_width - 10, prt_img_height - 10);

                        pdfGenerator.AddText(pageNum, X_Prt_Info, lastLine + eachCellHeight, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize - 2,
                            GetString("Part Name: ", maxCharCols) + GetChildNodeText(xmlPrtInfo, "prt_name"), Align.LeftAlign, "T1");

                        pdfGenerator.AddText(pageNum, X_Prt_Info, lastLine + 2 * eachCellHeight, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize - 2,
                            GetString("Customer: ", maxCharCols) + GetChildNodeText(xmlPrtInfo, "customer"), Align.LeftAlign, "T1");

                        pdfGenerator.AddText(pageNum, X_Prt_Info, lastLine + 3 * eachCellHeight, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize - 2,
                            GetString("WO Number: ", maxCharCols) + GetChildNodeText(xmlPrtInfo, "wo_number"), Align.LeftAlign, "T1");

                        pdfGenerator.AddText(pageNum, X_Prt_Info, lastLine + 4 * eachCellHeight, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize - 2,
                            GetString("Router Number: ", maxCharCols) + GetChildNodeText(xmlPrtInfo, "ro_number"), Align.LeftAlign, "T1");

                        pdfGenerator.AddText(pageNum, X_Prt_Info, lastLine + 5 * eachCellHeight, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize - 2,
                            GetString("Quantity: ", maxCharCols) + GetChildNodeText(xmlPrtInfo, "quantity"), Align.LeftAlign, "T1");

                        pdfGenerator.AddText(pageNum, X_Prt_Info, lastLine + 6 * eachCellHeight, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize - 2,
                            GetString("Estimate Time: ", maxCharCols) + GetChildNodeText(xmlPrtInfo, "prt_est_time"), Align.LeftAlign, "T1");

                        lastLine += calHeight;
                        yOffset += calHeight;
                    }

                    ++numPrt;
                }

                // xmlPrts.Count is the number of parts. An odd count leaves the final half row's
                // advance to be added here.
                if (xmlPrts.Count % 2 == 1)
                {
                    lastLine += calHeight;
                    yOffset = yOffset + calHeight;
                }



                // NEXT PAGE;
                list.Clear();

                // Add Sheet Image;
                xmlValue = xmlShtInfo.SelectSingleNode(@"./pic");
                // The sheet picture element must exist; only the file itself is checked. The
                // sizing matches the other image blocks: bitmap width into imageWidth, capped at
                // 408 and then at 198.
                if (File.Exists(strPath + xmlValue.InnerText))
                {
                    Bitmap newImage = new Bitmap(strPath + xmlValue.InnerText);
                    uint imageWidth, imageHeight;
                    imageWidth = (uint)(newImage.Width);
                    imageHeight = (uint)newImage.Height;
                    newImage.Dispose();

                    if (imageWidth > (uint)(pageWidth * 2.0 / 3))
                    {
                        imageHeight = (uint)(imageHeight * (2.0 / 3 * pageWidth / imageWidth));
                        imageWidth = (uint)(2.0 / 3 * pageWidth);
                    }

                    if (imageHeight > (uint)(pageHeight / 4.0))
                    {
                        imageWidth = (uint)(imageWidth * (0.25 * pageHeight / imageHeight));
                        imageHeight = (uint)(0.25 * pageHeight);
                    }

                    yOffset += imageHeight + 20;

                    if (yOffset > pageHeight - pageBottom)
                    {
                        pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                        ++pageNum;
                        yOffset = pageTop + imageHeight;

                        pdfGenerator.AddImage(pageNum, strPath + xmlValue.InnerText,
                            xOffset, yOffset, imageWidth, imageHeight);
                    }
                    else
                    {
                        pdfGenerator.AddImage(pageNum, strPath + xmlValue.InnerText,
                            xOffset, yOffset, imageWidth, imageHeight);
                    }
                }

                // Add Tool Table;


                 XmlNodeList xmlToolInfos = xmlShtInfo.SelectNodes(@"./tools/tool_info");
                    // A tool table is drawn only when at least one tools/tool_info exists, and
                    // each missing tool field falls back to an empty string.
                    if (xmlToolInfos != null && xmlToolInfos.Count > 0)
                    {
                        yOffset += 20;
                        if (yOffset > pageHeight - pageBottom)
                        {
                            pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                            ++pageNum;
                            yOffset = pageTop;
                        }

                        aligns = new Align[] { Align.LeftAlign, Align.LeftAlign, Align.LeftAlign, Align.LeftAlign, Align.LeftAlign };

                        list.Clear();
                        lastLine = yOffset;
                        strTitle = "TOOLS USED ON THE SHEET";
                        lastLine += fontSize + fontInCellOffset;
                        // The title and header row must both fit. For example, yOffset 730 gives
                        // lastLine 742, and 754 < 752 fails, so the table starts on a new page.
                        if ((lastLine + fontSize + fontInCellOffset) < pageHeight - pageBottom)
                        {
                            list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                                new string[] { "STATION", "TYPE", "ANGLE", "SIZE", "COUNT" }));
                        }
                        else
                        {
                            pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                            ++pageNum;
                            list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                                new string[] { "STATION", "TYPE", "ANGLE", "SIZE", "COUNT" }));
                            yOffset = pageTop;
                            lastLine = yOffset;
                        }

                        // Rows that would reach 752 flush the table so far with its current title,
                        // then continue on a new page under an empty title.
                        foreach (XmlNode toolInfo in xmlToolInfos)
                        {
                            lastLine += fontSize + fontInCellOffset;
                            if (lastLine < pageHeight - pageBottom)
                            {
                                list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                                new string[] { GetChildNodeText(toolInfo, "station", ""), GetChildNodeText(toolInfo, "tool_type", ""),
                                                GetChildNodeText(toolInfo, "tool_angle", ""), GetChildNodeText(toolInfo, "tool_size", ""),
                                                GetChildNodeText(toolInfo, "tool_count", "")}));
                            }
                            else
                            {
                                pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize,
                                                        new TableParams(5, fontSize + fontInCellOffset, new uint[] { 40, 110, 190, 120, 40 }),
                                                        strTitle, PDFLibrary.Align.LeftAlign, "T1", list.ToArray());
                                pdfGenerator.AddPage(pageWidth, pageHeight, 10, 10, 10, 10);
                                ++pageNum;
                                list.Clear();
                                list.Add(new TextTableRow(true, fontSize, "T1", aligns,
                                                new string[] { GetChildNodeText(toolInfo, "station", ""), GetChildNodeText(toolInfo, "tool_type", ""),
                                                GetChildNodeText(toolInfo, "tool_angle", ""), GetChildNodeText(toolInfo, "tool_size", ""),
                                                 GetChildNodeText(toolInfo, "tool_count", "")}));
                                strTitle = "";
                                yOffset = pageTop;
                                lastLine = yOffset;
                            }
                        }

                        pdfGenerator.AddTextTable(pageNum, xOffset, yOffset, System.Drawing.Color.White, System.Drawing.Color.Black, fontSize,
                                                new TableParams(5, fontSize + fontInCellOffset, new uint[] { 40, 110, 190, 120, 40 }),
                                                strTitle, PDFLibrary.Align.LeftAlign, "T3", list.ToArray());
                        // Advances by the rows in the last table piece, including the header when
                        // no break occurred.
                        yOffset += (uint)((fontSize + fontInCellOffset) * list.Count);
                        list.Clear();
                    }
                    
                // Leaves a 30-point gap after each sheet; the next sheet's heading adds 20 more.
                yOffset += 30;
            }

            return true;
        }

        /// <summary>
        /// Public entry for a nest-job XML. It writes a PDF beside the XML, named by replacing the
        /// last three characters with pdf (nest.xml becomes nest.pdf). It draws the whole job
        /// through MakeNestJob starting at page 1 with the cursor at 40, then saves with OutputPDF.
        /// Only the file's existence is checked, not its extension.
        /// </summary>
        public static bool MakePDFFromFWXMLNextNest(string xmlFileName, bool deleteFiles, bool popMsg)
        {
            if (!File.Exists(xmlFileName))
            {
                if (popMsg) MessageBox.Show(xmlFileName + " does not exist.");
                return false;
            }

            string pdfFilePath = xmlFileName.Substring(0, xmlFileName.Length - 3) + @"pdf"; 
            PDFGenerator pdfGenerator = new PDFGenerator(pdfFilePath);

            // Same page setup as the other entry points: 612 × 792 pages, 40-point margins and
            // 12-point rows.
            uint width = 612, height = 792;
            uint topOffset = 40, bottomOffset = 40, xOffset = 40;
            uint fontSize = 7, fontInCellOffset = 5;

            uint yCurrentOffset = topOffset, xCurrentOffset = xOffset;
            int pageNum = 1;

            if (!MakeNestJob(xmlFileName, ref pdfGenerator, ref pageNum, width, height, topOffset, bottomOffset, fontSize, fontInCellOffset, ref yCurrentOffset, ref xCurrentOffset, popMsg))
            {
                if (popMsg) MessageBox.Show("Next Nest - Call FWXMLBase failed.");
                return false;
            }

            // The file is written only after the whole job has been drawn; a failure here is
            // reported when popMsg is set and returns false.
            if (!pdfGenerator.OutputPDF())
            {
                if (popMsg) MessageBox.Show("Call OutputPDF failed.");
                return false;
            }

            return true;
        }
    }
}
