/*
 * Generates Code 39 barcode images and label pictures for the parts of a nesting job, and records
 * their paths in XML. SetXmlJobName reads the job file and fills the part list, the stack sheet,
 * program and machine names, the NC file names and the path of the label settings file. It must be
 * called before the form loads, because the Load handler works only from that state. On load,
 * ReadSetting lays out the label controls, OutputBarcode draws each part onto the label group box
 * and saves it as a JPEG, and OutputBarcodeEx attaches the NC file and next-operation barcodes.
 * The entries go either into a separate -BarCode.xml report, which is then converted to PDF, or
 * back into the job file, and the form then closes itself.
 */
using System;
using System.Windows.Forms;
using BarcodeLib;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Xml;
using System.Collections.Generic;

namespace IxdaLin
{
	/// <summary>
	/// FormPartBarcode이 대한 요약 설명입니다.
	/// </summary>
	public class FormPartBarcode : System.Windows.Forms.Form
	{
		#region 공개 맴버
		/// <summary>
		/// Barcode text is cut to this many characters in SetPart and SaveStringToBitmap, so the
		/// count reaching AdjustWidth never exceeds 48 and falls at most into its widest band.
		/// </summary>
		private const int maxCount = 48;
		#endregion

		#region Member Variables

		/// <summary>
		/// Directory of the job file, including its trailing backslash, or empty when the path has
		/// none; it prefixes every image path that is written.
		/// </summary>
		private string XmlJobPath = "";
		private string XmlJobFileName = "";
		/// <summary>
		/// Job file name without its directory and without its last four characters; it is used as
		/// the prefix of the per-part image names.
		/// </summary>
		private string XmlJobName = "";
		/// <summary>
		/// Default data for the xml-stylesheet instruction of a separate report; SetXmlJobName
		/// replaces it with the job file's own instruction when one exists.
		/// </summary>
		private string StyleSheetName = "type=\"text/xsl\" href=\"ReportStyleBarCode.xsl\"";
		/// <summary>
		/// Path of the label layout file, taken from barcode_report_file and loaded by ReadSetting.
		/// </summary>
		private string XmlPartLabelSetting = "";
		/// <summary>
		/// True writes the barcode entries into the job file itself; a barcode_report_type of
		/// anything other than "1" switches to a separate report file.
		/// </summary>
		private bool AppendMode = true;
		// 스텍생산 적용
		private string sheetName = "";
		/// <summary>
		/// Filled from stk_sht_info; each non-empty name gets its own barcode image in
		/// OutputBarcode.
		/// </summary>
		private string programName = "";
		private string machineName = "";
		// 다음공정 적용
		private string nextOperation = "";

		/// <summary>
		/// NC file names without their directories, in document order and with duplicates kept;
		/// OutputBarcodeEx consumes this list and then clears it.
		/// </summary>
		private System.Collections.ArrayList NCFileList = new System.Collections.ArrayList();
		/// <summary>
		/// Maps the prt_BarCode text to prt_name; OutputBarcode uses the key as the output image
		/// path and encodes the value.
		/// </summary>
		private Dictionary<string, string> StackPartList = new Dictionary<string, string>();
		/// <summary>
		/// Distinct stk_layout_name values across all sheets, kept in first-seen order.
		/// </summary>
		private System.Collections.ArrayList StackMultiShtList = new System.Collections.ArrayList();
		/// <summary>
		/// NestedPart entries; parts that IsSamePart matches are merged into one entry by summing
		/// their quantities.
		/// </summary>
		private System.Collections.ArrayList PartList = new System.Collections.ArrayList();

		private System.Windows.Forms.GroupBox groupBoxLabel;
		private System.Windows.Forms.PictureBox pictureBoxPartName;
		private System.Windows.Forms.Label labelPartName;
		private System.Windows.Forms.PictureBox pictureBoxQuantity;
		private System.Windows.Forms.Label labelDueDate;
		private System.Windows.Forms.PictureBox pictureBoxPart;
		/// <summary>
		/// Set when the job has an stk_sht_info node, even one without children; that alone is
		/// enough to keep SetXmlJobName from returning early.
		/// </summary>
		public bool bOutputStkBarcode = false;

		private System.Windows.Forms.Label labelQuantity;
		private System.Windows.Forms.Label labelSize;
		private System.Windows.Forms.Label labelWordOrder;

		/// <summary>
		/// 필수 디자이너 변수입니다.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Inner XML of the settings file's params node; OutputBarcode copies it unchanged into
		/// barcode_params.
		/// </summary>
		private string XmlLabelSizeSetting;

		/// <summary>
		/// Read from SummaryOly; when true, one label per part is recorded and the per-quantity
		/// item entries are skipped.
		/// </summary>
		private bool SummaryOutputOnly = false;

		/// <summary>
		/// From nc_file_type "1"; it chooses whether NC barcodes go under n_params or are spread
		/// across the sht_info nodes.
		/// </summary>
		private bool ncFileType = false;

		#endregion				// Member Variables

		#region Constructor and Destructor
		public FormPartBarcode()
		{
			//
			// Windows Form 디자이너 지원에 필요합니다.
			//
			InitializeComponent();
		}

		/// <summary>
		/// 사용 중인 모든 리소스를 정리합니다.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#endregion

		#region Windows Form 디자이너에서 생성한 코드
		/// <summary>
		/// 디자이너 지원에 필요한 메서드입니다. 
		/// 이 메서드의 내용을 코드 편집기로 수정하지 마십시오.
		/// </summary>
		private void InitializeComponent()
		{
			this.groupBoxLabel = new System.Windows.Forms.GroupBox();
			this.pictureBoxPartName = new System.Windows.Forms.PictureBox();
			this.labelPartName = new System.Windows.Forms.Label();
			this.pictureBoxQuantity = new System.Windows.Forms.PictureBox();
			this.labelDueDate = new System.Windows.Forms.Label();
			this.pictureBoxPart = new System.Windows.Forms.PictureBox();
			this.labelQuantity = new System.Windows.Forms.Label();
			this.labelSize = new System.Windows.Forms.Label();
			this.labelWordOrder = new System.Windows.Forms.Label();
			this.groupBoxLabel.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxPartName)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxQuantity)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxPart)).BeginInit();
			this.SuspendLayout();
			// 
			// groupBoxLabel
			// 
			this.groupBoxLabel.AutoSize = true;
			this.groupBoxLabel.BackColor = System.Drawing.Color.White;
			this.groupBoxLabel.Controls.Add(this.pictureBoxPartName);
			this.groupBoxLabel.Controls.Add(this.labelPartName);
			this.groupBoxLabel.Controls.Add(this.pictureBoxQuantity);
			this.groupBoxLabel.Controls.Add(this.labelDueDate);
			this.groupBoxLabel.Controls.Add(this.pictureBoxPart);
			this.groupBoxLabel.Controls.Add(this.labelQuantity);
			this.groupBoxLabel.Controls.Add(this.labelSize);
			this.groupBoxLabel.Controls.Add(this.labelWordOrder);
			this.groupBoxLabel.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
			this.groupBoxLabel.Location = new System.Drawing.Point(22, 16);
			this.groupBoxLabel.Name = "groupBoxLabel";
			this.groupBoxLabel.Size = new System.Drawing.Size(668, 225);
			this.groupBoxLabel.TabIndex = 12;
			this.groupBoxLabel.TabStop = false;
			// 
			// pictureBoxPartName
			// 
			this.pictureBoxPartName.ErrorImage = null;
			this.pictureBoxPartName.Location = new System.Drawing.Point(15, 33);
			this.pictureBoxPartName.Name = "pictureBoxPartName";
			this.pictureBoxPartName.Size = new System.Drawing.Size(250, 50);
			this.pictureBoxPartName.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pictureBoxPartName.TabIndex = 0;
			this.pictureBoxPartName.TabStop = false;
			// 
			// labelPartName
			// 
			this.labelPartName.AutoSize = true;
			this.labelPartName.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 134);
			this.labelPartName.Location = new System.Drawing.Point(19, 16);
			this.labelPartName.Name = "labelPartName";
			this.labelPartName.Size = new System.Drawing.Size(62, 13);
			this.labelPartName.TabIndex = 0;
			this.labelPartName.Text = "PartName";
			// 
			// pictureBoxQuantity
			// 
			this.pictureBoxQuantity.Location = new System.Drawing.Point(15, 165);
			this.pictureBoxQuantity.Name = "pictureBoxQuantity";
			this.pictureBoxQuantity.Size = new System.Drawing.Size(200, 40);
			this.pictureBoxQuantity.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
			this.pictureBoxQuantity.TabIndex = 1;
			this.pictureBoxQuantity.TabStop = false;
			// 
			// labelDueDate
			// 
			this.labelDueDate.AutoSize = true;
			this.labelDueDate.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 134);
			this.labelDueDate.Location = new System.Drawing.Point(19, 115);
			this.labelDueDate.Name = "labelDueDate";
			this.labelDueDate.Size = new System.Drawing.Size(65, 13);
			this.labelDueDate.TabIndex = 2;
			this.labelDueDate.Text = "Due Date:";
			// 
			// pictureBoxPart
			// 
			this.pictureBoxPart.Location = new System.Drawing.Point(541, 123);
			this.pictureBoxPart.Name = "pictureBoxPart";
			this.pictureBoxPart.Size = new System.Drawing.Size(96, 79);
			this.pictureBoxPart.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			this.pictureBoxPart.TabIndex = 2;
			this.pictureBoxPart.TabStop = false;
			// 
			// labelQuantity
			// 
			this.labelQuantity.AutoSize = true;
			this.labelQuantity.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 134);
			this.labelQuantity.Location = new System.Drawing.Point(19, 146);
			this.labelQuantity.Name = "labelQuantity";
			this.labelQuantity.Size = new System.Drawing.Size(54, 13);
			this.labelQuantity.TabIndex = 3;
			this.labelQuantity.Text = "Quantity";
			// 
			// labelSize
			// 
			this.labelSize.AutoSize = true;
			this.labelSize.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 134);
			this.labelSize.Location = new System.Drawing.Point(523, 101);
			this.labelSize.Name = "labelSize";
			this.labelSize.Size = new System.Drawing.Size(122, 13);
			this.labelSize.TabIndex = 4;
			this.labelSize.Text = "24.50 * 24.50 * 0.06";
			// 
			// labelWordOrder
			// 
			this.labelWordOrder.AutoSize = true;
			this.labelWordOrder.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 134);
			this.labelWordOrder.Location = new System.Drawing.Point(19, 95);
			this.labelWordOrder.Name = "labelWordOrder";
			this.labelWordOrder.Size = new System.Drawing.Size(76, 13);
			this.labelWordOrder.TabIndex = 1;
			this.labelWordOrder.Text = "Work Order:";
			// 
			// FormPartBarcode
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.AutoSize = true;
			this.ClientSize = new System.Drawing.Size(702, 266);
			this.Controls.Add(this.groupBoxLabel);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FormPartBarcode";
			this.Text = "FormPartBarcode";
			this.Load += new System.EventHandler(this.FormMain_Load);
			this.groupBoxLabel.ResumeLayout(false);
			this.groupBoxLabel.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxPartName)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxQuantity)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.pictureBoxPart)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		#region Methods
		// Xml File Name Address Setting
		public void SetXmlJobName(string xmlJobFileName)
		{
			XmlJobFileName = xmlJobFileName;
			int	nLastPos = xmlJobFileName.LastIndexOf('\\');
			// Takes the text after the last backslash and drops four characters; for example
			// "C:\jobs\A1.xml" gives nLastPos 7, and Substring(8, 14 - 7 - 1 - 4 = 2) returns
			// "A1".
			XmlJobName = xmlJobFileName.Substring(nLastPos + 1, xmlJobFileName.Length - nLastPos - 1 - 4);
			XmlJobPath = xmlJobFileName;
			XmlJobPath = XmlJobPath.Substring(0, nLastPos + 1);

			// XML 에서 Stack 정보 구한다.
			XmlDocument doc = new XmlDocument();
			// With no resolver, external resources such as DTDs referenced by the job file are not
			// fetched while loading.
			doc.XmlResolver = null;
			doc.Load(XmlJobFileName);
			bool	bNeedBarcodeLabelSetting = false;	// Label Setting
			bool	bNeedNCFileSetting = false;			// NCFile Setting
			// Only the direct children of the root element are scanned here; the nested part and
			// sheet data are read further down with XPath.
			foreach(XmlNode node in doc.DocumentElement.ChildNodes)
			{
				if (node.Name == "barcode_report_file")	{
					bNeedBarcodeLabelSetting = true;
					XmlPartLabelSetting = node.InnerText;
				}	else if (node.Name == "barcode_report_type")	{
					bNeedBarcodeLabelSetting = true;
					AppendMode = node.InnerText == "1";
				}	else if (node.Name == "nc_file_name")	{
					bNeedNCFileSetting = true;
					string str = node.InnerText;
					int nPos = str.LastIndexOf("\\");
					// Keeps the text after the last backslash, or the whole string when there is
					// none.
					str = str.Substring(nPos + 1, str.Length - nPos - 1);
					NCFileList.Add(str);
				}	else if (node.Name == "nc_file_type")	{
					ncFileType = node.InnerText == "1";
				}	else if (node.Name == "next_operation_name")	{
					nextOperation = node.InnerText;
					int nPos = nextOperation.LastIndexOf("\\");
					nextOperation = nextOperation.Substring(nPos + 1, nextOperation.Length - nPos - 1);
				}	else if (node.Name == "stk_sht_info")	{
					bOutputStkBarcode = true;
					foreach(XmlNode node2 in node.ChildNodes)
					{
						if (node2.Name == "stk_layout_name")
						{
							sheetName = node2.InnerText;
						}
						else if (node2.Name == "stk_pro_name")
						{
							programName = node2.InnerText;
						}
						else if (node2.Name == "stk_mac_name")
						{
							machineName = node2.InnerText;
						}
					}
				}
			}

			// 모든 파트 라벨 출력설정이 없으면 ...
			if (bOutputStkBarcode==false && bNeedBarcodeLabelSetting==false && bNeedNCFileSetting==false)
				return;

			// The stylesheet instruction sits before the root element, so it is looked for among
			// the document's own child nodes; the first one found is used.
			foreach (XmlNode node in doc.ChildNodes)
            {
                if (node.NodeType == XmlNodeType.ProcessingInstruction &&
                    node.Name == "xml-stylesheet")
                {
                    StyleSheetName = node.InnerText;
                    break;
                }
            }
            {
                if (bNeedBarcodeLabelSetting)
                {
                    // Parts come from sheets when that path matches anything; the sheet-less
                    // layout is tried only when it finds nothing, so one file never contributes
                    // from both.
                    XmlNodeList xmlNodeList = doc.SelectNodes("/report/shts/sht_info/prts/prt_info");
                    if (xmlNodeList.Count == 0)
                    {
                        xmlNodeList = doc.SelectNodes("/report/shts/prts/prt_info");
                    }

                    foreach (XmlNode node in xmlNodeList)
                    {
                        // Merging example: two prt_info nodes for the same part with quantities 3
                        // and 2 leave one entry of 5 at the position of the first one.
                        bool bFlagSame = false;
                        NestedPart PartInfo = new NestedPart();
                        PartInfo.ReadPartNode(node);
                        for (int i = 0; i < PartList.Count; i++)
                        {
                            NestedPart part = (NestedPart)(PartList[i]);
                            if (PartInfo.IsSamePart(part))
                            {
                                part.Quantity += PartInfo.Quantity;
                                bFlagSame = true;
                                break;
                            }
                        }
                        if (!bFlagSame)
                            PartList.Add(PartInfo);
                    }
                }

                // Runs even without label settings; each sheet's stk_mac_name overwrites
                // machineName, so the last sheet that has one decides the value.
                XmlNodeList nodeStkPrtList = doc.SelectNodes("/report/shts/sht_info");
                foreach (XmlNode node in nodeStkPrtList)
                {
                    foreach(XmlNode node1 in node.ChildNodes)
                    {
                        if (node1.Name == "stk_layout_name")
                        {
                            if (!StackMultiShtList.Contains(node1.InnerText))
                                StackMultiShtList.Add(node1.InnerText);
                        }
                        if (node1.Name == "stk_mac_name")
                        {
                            machineName = node1.InnerText;
                        }
                    }
                }

                // A stack part is recorded only when both prt_name and prt_BarCode are present;
                // the first entry for a given barcode text is kept.
                XmlNodeList xmlNodeList2 = doc.SelectNodes("/report/shts/sht_info/stk_prt_info");
                foreach (XmlNode node in xmlNodeList2)
                {
                    XmlNode node1 = node.SelectSingleNode("prt_name");
                    if (node1 != null)
                    {
                        XmlNode node2 = node.SelectSingleNode("prt_BarCode");
                        if (node2 != null)
                        {
                            string strName = node2.InnerText;
                            if (!StackPartList.ContainsKey(strName))
                                StackPartList.Add(strName, node1.InnerText);
                        }
                    }
                }

                // Report-level stack parts are added after the sheet-level ones, so a barcode text
                // already taken from a sheet keeps its sheet value.
                XmlNodeList xmlNodeList3 = doc.SelectNodes("/report/stk_prts_info/stk_prt_info");
                foreach (XmlNode node in xmlNodeList3)
                {
                    XmlNode node1 = node.SelectSingleNode("prt_name");
                    if (node1 != null)
                    {
                        XmlNode node2 = node.SelectSingleNode("prt_BarCode");
                        if (node2 != null)
                        {
                            string strName = node2.InnerText;
                            if (!StackPartList.ContainsKey(strName))
                                StackPartList.Add(strName, node1.InnerText);
                        }
                    }
                }
            }
        }
		/// <summary>
		/// Fallback picture for text that the encoder rejects: a red box with crossed diagonals
		/// above one line of the text. For example, a height of 50 with a 13-pixel font puts the
		/// text at y 37. Returns null if the drawing throws.
		/// </summary>
		private Bitmap MakeErrorImage(Barcode barcode, string strPartName, int width, int height)
		{
			try
			{
				Bitmap b = new Bitmap(width, height);
				Font font = barcode.LabelFont;
				using(Graphics g = Graphics.FromImage(b)) 
				{
					g.Clear(Color.White);

					StringFormat format = new StringFormat();

					format.Alignment = StringAlignment.Near;
					format.LineAlignment = StringAlignment.Near;
					// This later assignment is the one that takes effect, so the text is centred
					// horizontally and placed at the top of its line.
					format.Alignment = StringAlignment.Center;

					int labelY = b.Height - font.Height;
					Rectangle rect = new Rectangle( 0, 0, b.Width-1, labelY);
					g.DrawLine(Pens.Red, rect.Location, new Point(rect.Right, rect.Bottom));
					g.DrawLine(Pens.Red, new Point(rect.Left, rect.Bottom), new Point(rect.Right, rect.Top));
					g.DrawRectangle(Pens.Red, rect);

					g.DrawString(strPartName, 
						font,
						new SolidBrush(barcode.ForeColor),
						new RectangleF(0f, labelY, b.Width, font.Height),
						format);
				}				
				return b;
			}
			catch(Exception ex) 
			{}
			return null;
		}
		/// <summary>
		/// Fills every label control for one part: the text fields, the part picture, and the name
		/// and quantity barcodes. It then moves the picture beside the name barcode when there is
		/// room. Any exception is swallowed, which leaves the controls as far as they had been set.
		/// </summary>
		private void SetPart(NestedPart PartInfo)
		{
			try
			{
				Barcode barcode = new Barcode(); 
				barcode.IncludeLabel = true;
				barcode.Alignment = AlignmentPositions.CENTER;

				labelDueDate.Text = "Due Date: " + PartInfo.DueDate;
				labelWordOrder.Text = "Work Order: " + PartInfo.WoNumber;
				labelSize.Text = PartInfo.GetPartSizeInfo();
				try	{
					// The picture path is built from the part and the job directory.
					pictureBoxPart.Load(PartInfo.GetPartJpgPath(XmlJobPath));
				}	catch (Exception ex)	{
					// A missing part picture leaves the picture box empty, and the barcodes are
					// still made for this part.
					pictureBoxPart.Image = null;
				}

				int nBarWidth = 450;
				int nBarHeight = 50;

				// Encoding example: "bracket_a" becomes "BRACKET-A", which is 9 characters, so
				// AdjustWidth gives 200.
				string strData = PartInfo.PartName;
				strData = strData.ToUpper();
				strData = strData.Replace('_', '-');
				int nCount = strData.Length;
				if (nCount > maxCount)	{
					strData = strData.Substring(0, maxCount);
					nCount = maxCount;
				}

				nBarWidth = AdjustWidth(nCount);
				try	{
					pictureBoxPartName.Image = barcode.Encode(TYPE.CODE39, strData, nBarWidth, nBarHeight);
				}	catch (Exception ex)	{
					// The name image always gets some picture on failure, so SaveBitmap can still
					// save a part-name file for this part.
					pictureBoxPartName.Image = MakeErrorImage(barcode, strData, nBarWidth, nBarHeight);
				}

				// The width follows the digit count of the quantity; for example, 120 has 3 digits
				// and gets 200. When encoding fails the quantity image is left empty.
				nCount = PartInfo.Quantity.ToString().Length;
				nBarWidth = AdjustWidth(nCount);
				try	{
					pictureBoxQuantity.Image = barcode.Encode (TYPE.CODE39, PartInfo.Quantity.ToString(), nBarWidth, nBarHeight);
				}	catch (Exception ex)	{
					pictureBoxQuantity.Image = null;
				}

				// 위치 조정
				double xy = (double)pictureBoxPart.Width / pictureBoxPart.Height;
				// The part picture keeps its width-to-height ratio; for a 96 x 79 box the ratio is
				// about 1.22, so a maximum height of 100 gives a width of 121.
				int maxHeight = groupBoxLabel.Bottom - pictureBoxPartName.Top - 12;
				int maxWidth = (int)(maxHeight * xy);
				// Only when the space right of the name barcode, less a 12-pixel margin, exceeds
				// that width; otherwise the picture and size label stay where the layout put them.
				if (groupBoxLabel.Right - pictureBoxPartName.Right - 12 > maxWidth)
				{
					// Math.Max keeps both controls from moving left of their configured positions,
					// and they sit 6 pixels right of the barcode.
					labelSize.Left = Math.Max(labelSize.Left, pictureBoxPartName.Right + 6);
					pictureBoxPart.Left = Math.Max(pictureBoxPart.Left, pictureBoxPartName.Right + 6);

					labelSize.Top = labelPartName.Top;
					pictureBoxPart.Top = pictureBoxPartName.Top;
					pictureBoxPart.Size = new Size(maxWidth, maxHeight);
				}
			}
			catch(Exception ex) 
			{}
		}
		// 문자 수에 따라 바코드 폭을 정함
		private int AdjustWidth(int nCount)	{
			// Picks a barcode width from the character count by bands: under 10 gives 200, up to
			// 24 gives 350, then 450, 500, 550 and 600 in steps of five characters, and 45 or more
			// gives 650. For example, 32 characters give 500.
			int barWidth = 460;
			if (nCount >= 45)	{
				barWidth = 650;
			}	else if (nCount >= 40)	{
				barWidth = 600;
			}	else	{
				if (nCount >= 35)	{
					barWidth = 550;
				}	else	{
					if (nCount >= 30)	{
						barWidth = 500;
					}	else	{
						if (nCount >= 25)	{
							barWidth = 450;
						}	else	{
							if (nCount >= 15)	{
								barWidth = 350;
							}	else	{
								if (nCount >= 10)	{
									barWidth = 350;
								}	else	{
									barWidth = 200;
								}
							}
						}
					}
				}
			}
			return barWidth;
		}
		/// <summary>
		/// An empty nodeText leaves the element without a text node; the node returned is the one
		/// that was appended, so the caller can nest further children under it.
		/// </summary>
		private System.Xml.XmlNode CreateNode(System.Xml.XmlDocument xmlDoc, XmlNode parNode, string nodeName, string nodeText)
		{
			XmlNode node = xmlDoc.CreateElement(nodeName);
			if (nodeText != "")
				node.InnerText = nodeText;
			return parNode.AppendChild(node);
		}
		/// <summary>
		/// Converts the label size to pixels at 120 per inch, or 4.724 per millimetre, which is the
		/// same 120 dpi. The form grows by the excess over 480 x 240; for example, a 5-inch width
		/// gives 600 pixels and a form width of 670.
		/// </summary>
		private void SetLabelSize(bool inch, float width, float height)
		{
			groupBoxLabel.Width = (int)(width * (inch ? 120 : 4.724));
			groupBoxLabel.Height = (int)(height * (inch ? 120f : 4.724f));
			if (groupBoxLabel.Width > 480)
				this.Width = 550 + groupBoxLabel.Width - 480;
			if (groupBoxLabel.Height > 240)
				this.Height = 360 + groupBoxLabel.Height - 240;
		}
		private bool SaveBitmap(string rptName, string prtName)
		{
			try
			{				
				// Captures the group box as it is currently rendered, so the label image reflects
				// what SetPart has just placed in the controls.
				Bitmap bmp = new Bitmap(groupBoxLabel.Width, groupBoxLabel.Height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
				groupBoxLabel.DrawToBitmap(bmp, new Rectangle(0, 0, groupBoxLabel.Width, groupBoxLabel.Height));
				bmp.Save(rptName, System.Drawing.Imaging.ImageFormat.Jpeg);
				bmp.Dispose();

				// Returns false only on an exception, and OutputBarcode then writes no XML entries
				// for that part.
				if (pictureBoxPartName.Image != null) 
				{ 
					pictureBoxPartName.Image.Save(prtName, System.Drawing.Imaging.ImageFormat.Jpeg); 
				}				
				return true;
			}
			catch(Exception ex)
			{}
			return false;
		}
		private void ReadSetting(string strFileName)
		{
			// Every designer control is hidden first, so only the ones named in the Label section
			// appear; if the settings file is missing, all of them stay hidden.
			labelPartName.Visible = false; 
			labelQuantity.Visible = false;
			pictureBoxPartName.Visible = false; 
			pictureBoxQuantity.Visible = false;
			labelSize.Visible = false;
			pictureBoxPart.Visible = false;
			labelDueDate.Visible = false;
			labelWordOrder.Visible = false;
			// label 
			XmlLabelSizeSetting = null;
			SummaryOutputOnly = false;
			try
			{		
				if (System.IO.File.Exists(strFileName)) 
				{
					XmlDocument xmlDoc = new XmlDocument();
					xmlDoc.XmlResolver = null;
					xmlDoc.Load(strFileName);
					foreach(XmlNode node in xmlDoc.DocumentElement.ChildNodes)
					{
						if (node.Name == "params") 
						{
							XmlLabelSizeSetting = node.InnerXml;
						}		
						else if (node.Name == "SummaryOly") 
						{
							// A non-numeric value makes int.Parse throw, and the outer catch ends
							// reading at that point, keeping whatever was already applied.
							SummaryOutputOnly = int.Parse(node.InnerText) == 1;
						}
						else if (node.Name == "Label")
						{
							foreach(XmlNode node1 in node.ChildNodes)
							{
								// FW_Text and FW_Bmp add a new control each time they appear; the
								// other types reuse a designer control, so listing one of them
								// twice only moves it again.
								Control wind = null;
								if (node1.Attributes != null)
								{
									if (node1.Attributes["type"] != null)
									{
										string typeString = node1.Attributes["type"].Value;
										if (typeString == "FW_Text")	{
											wind = new Label();
											groupBoxLabel.Controls.Add(wind);
										}	else if (typeString == "FW_Bmp")	{
											wind = new PictureBox();
											groupBoxLabel.Controls.Add(wind);
										}	else if (typeString == "FW_PartName")	{
											wind = labelPartName;
										}	else if (typeString == "FW_PartQuantity")	{
											wind = labelQuantity;
										}	else if (typeString == "FW_PartName_BarCode")	{
											wind = pictureBoxPartName;
										}	else if (typeString == "FW_PartQuantity_BarCode")	{
											wind = pictureBoxQuantity;
										}	else if (typeString == "FW_PartSize")	{
											wind = labelSize;
										}	else if (typeString == "FW_PartBmp")	{
											wind = pictureBoxPart;
										}	else if (typeString == "FW_DueDate")	{
											wind = labelDueDate;
										}	else if (typeString == "FW_WorkOrder")	{
											wind = labelWordOrder;
										}	else	{
											wind = null;
										}
									}
								}
								
								if (wind != null)
								{
									wind.Visible = true;
									// Attributes are applied in document order; a non-empty value
									// sets a Label's text, or loads an image from that path into a
									// PictureBox and stretches it.
									foreach (XmlAttribute labelAttribute in node1.Attributes)
									{
										if (labelAttribute.Name == "x")
											wind.Left = int.Parse(labelAttribute.InnerText);
										else if (labelAttribute.Name == "y")
											wind.Top = int.Parse(labelAttribute.InnerText);
										else if (labelAttribute.Name == "width")
											wind.Width = int.Parse(labelAttribute.InnerText);
										else if (labelAttribute.Name == "height")
											wind.Height = int.Parse(labelAttribute.InnerText);
										else if (labelAttribute.Name == "value" && labelAttribute.InnerText != "")
										{
											if (wind is Label)
											{
												wind.Text = labelAttribute.InnerText;
											}
											else if (wind is PictureBox) 
											{
												PictureBox pictureBox = wind as PictureBox;											
												pictureBox.SizeMode = PictureBoxSizeMode.StretchImage;
												pictureBox.Load(labelAttribute.InnerText);
											}
										}										
									}
								}
							}
						}
					}
				}
			}
			catch{}
		}
		/// <summary>
		/// Writes the standalone stack barcodes first, then barcode_params, then rebuilds
		/// barcode_label and barcode_label_name from PartList. The standalone images go through
		/// pictureBoxPartName, so they have to come before the part loop, where SetPart puts each
		/// part's own barcode back into it.
		/// </summary>
		private void OutputBarcode(System.Xml.XmlDocument xmlDoc, XmlNode parNode)
		{
			if (sheetName.Length > 0)
			{
				SaveStringToBitmap(XmlJobPath + sheetName + "-sht-barcode.jpg", sheetName);
			}
			if (programName.Length > 0)
			{
				SaveStringToBitmap(XmlJobPath + programName + "-prg-barcode.jpg", programName);
			}
			if (machineName.Length > 0)
			{
				SaveStringToBitmap(XmlJobPath + machineName + "-mac-barcode.jpg", machineName);
			}
			foreach(string strName in StackMultiShtList)
			{
				SaveStringToBitmap(XmlJobPath + strName + "-sht-barcode.jpg", strName);
				// Each multi-sheet layout name gets both a sheet image and a program image encoded
				// from the same text.
				SaveStringToBitmap(XmlJobPath + strName + "-prg-barcode.jpg", strName);
			}

			foreach (KeyValuePair<string, string> pair in StackPartList)
			{
				SaveStringToBitmap(pair.Key, pair.Value);
			}

			XmlNode barcodeParamsNode;
			try
			{
                if (XmlLabelSizeSetting != null && XmlLabelSizeSetting.Length > 0)
                {
                    barcodeParamsNode = xmlDoc.CreateElement("barcode_params");
                    barcodeParamsNode.InnerXml = XmlLabelSizeSetting;
                    parNode.AppendChild(barcodeParamsNode);
                }
			}	catch(Exception ex)	{}
			{
				// Any existing barcode_label and barcode_label_name nodes are removed and
				// recreated, so running on the same document again replaces the entries instead of
				// repeating them.
				XmlNode labelParams = parNode.SelectSingleNode("barcode_label");
				if (labelParams != null)
					parNode.RemoveChild(labelParams);
				labelParams = xmlDoc.CreateElement("barcode_label");
				parNode.AppendChild(labelParams);
			
				// label_file_name 설정
				{
					XmlNode fileNameNode = parNode.SelectSingleNode("barcode_label_name");
					if (fileNameNode != null)
						parNode.RemoveChild(fileNameNode);
					fileNameNode = xmlDoc.CreateElement("barcode_label_name");
					parNode.AppendChild(fileNameNode);
					XmlNode groupNode = null;
					XmlNode partNode = null;
					int nGroupCount = 1;
					int	nFileNameCount = 1;
					string	namePrefix = XmlJobName + "-";
					Point	posLabelSize = labelSize.Location;
					Point	posPart = pictureBoxPart.Location;
					Size	sizePart = pictureBoxPart.Size;
					Size	sizeLabel = labelSize.Size;

                    foreach (NestedPart part in PartList)
					{
						SetPart(part);
						// For job "A1", part "P" and a counter of 1, the names are
						// "A1-P1-barcode.jpg" and "A1-P1-PRT-barcode.jpg"; the counter advances
						// only after a successful save.
						string	strPngFullName = namePrefix + part.PartName + nGroupCount.ToString() + "-barcode.jpg";
						string	strPrtJpgFullName = namePrefix + part.PartName + nGroupCount.ToString() + "-PRT-barcode.jpg";
						if (SaveBitmap(XmlJobPath + strPngFullName, XmlJobPath + strPrtJpgFullName))
						{
							// Labels are paired: counter 1 opens a group_label, 2 joins it, and 3
							// opens the next one.
							if (groupNode == null || (nGroupCount % 2) == 1)
								groupNode = CreateNode(xmlDoc, labelParams, "group_label", "");
							
							XmlNode labelNode = CreateNode(xmlDoc, groupNode, "part_label", "");
							CreateNode(xmlDoc, labelNode, "barcode", XmlJobPath + strPngFullName);
							++ nGroupCount;

							// Summary only
							if (!SummaryOutputOnly) 
							{
								// One item per unit of quantity, each pointing to the part-name
								// image. Items are paired in groups of two with a counter that
								// carries on across parts, so a group can hold the last item of
								// one part and the first of the next.
								for(int nQty = 0; nQty < part.Quantity; ++ nQty)
								{
									if (partNode == null || (nFileNameCount % 2) == 1)
										partNode = CreateNode(xmlDoc, fileNameNode, "group", "");
							
									XmlNode fileNameNode2 = CreateNode(xmlDoc, partNode, "item", "");
									XmlAttribute xmlAttribute = xmlDoc.CreateAttribute("img");
									xmlAttribute.Value = XmlJobPath + strPrtJpgFullName;
									fileNameNode2.Attributes.Append(xmlAttribute);
									++ nFileNameCount;
								}
							}
						}
						// Restores the layout captured before the loop, because SetPart may move
						// and resize these controls for each part.
						labelSize.Location = posLabelSize;
						pictureBoxPart.Location = posPart;
						labelSize.Size = sizeLabel;
						pictureBoxPart.Size = sizePart;
					}
				}
			}
		}
		/// <summary>
		/// Makes program barcodes for the NC file names and a barcode for the next operation, and
		/// adds their paths to the document. An exception at any step ends the method silently.
		/// </summary>
		private void OutputBarcodeEx(System.Xml.XmlDocument xmlDoc, XmlNode parNode)
		{
			try
			{
				int	nNCFileCount = 0;
				foreach (string strFileName in NCFileList)
				{
					if (strFileName.Length>0 && SaveStringToBitmap(XmlJobPath + strFileName + "-prg-barcode.jpg", strFileName))
					{
						string path = XmlJobPath + strFileName + "-prg-barcode.jpg";
						// Single type: every barcode goes under n_params. Otherwise the nth saved
						// file goes to the nth sht_info, if there is one, and the counter only
						// advances on a successful save.
						if (!ncFileType)	
						{	// 어셈블리를 건 다중파트 strFileName	만 있으면 됨
							XmlNode prgNode = parNode.SelectSingleNode("n_params");
							if (prgNode != null)
								CreateNode(xmlDoc, prgNode, "ncfile_name_barcode", path);
						}	else	{	// 다수타입의 strFileName 이 여러개 있을수 있음
							XmlNode prgNode = parNode.SelectSingleNode("shts");
							if (prgNode != null)	{
								XmlNodeList prgNodeList = prgNode.SelectNodes("sht_info");
								if (nNCFileCount < prgNodeList.Count)
									CreateNode(xmlDoc, prgNodeList.Item(nNCFileCount), "ncfile_name_barcode", path);
								++ nNCFileCount;
							}
						}
					}
				}
				// Cleared so that a later call does not produce the same NC barcodes again.
				NCFileList.Clear();

				// 다음 공정 명 을 추가한다.
				if (nextOperation.Length > 0)
				{
					if (SaveStringToBitmap(XmlJobPath + nextOperation + "-oper-barcode.jpg", nextOperation))
					{
						string path = XmlJobPath + nextOperation + "-oper-barcode.jpg";
						XmlNode prgNode = parNode.SelectSingleNode("n_params");
						CreateNode(xmlDoc, prgNode, "next_operation_barcode", path);
					}
				}
			}
			catch(Exception ex)	{}
		}
		/// <summary>
		/// Encodes one string as a label-less, left-aligned Code 39 image 35 pixels high, with
		/// commas as well as underscores turned into hyphens, and saves it as a JPEG. It draws
		/// through pictureBoxPartName, replacing that control's image. It returns false only when
		/// saving throws.
		/// </summary>
		private bool SaveStringToBitmap(string pathName, string name)
		{
			try
			{
				Barcode barcode = new Barcode();
				barcode.IncludeLabel    = false;
				barcode.Alignment = AlignmentPositions.LEFT;
				int nBarWidth = 460;
				int nBarHeight = 35;
				string strData = name;
				strData = strData.ToUpper();
				strData = strData.Replace('_', '-');
				strData = strData.Replace(',', '-');
				int nCount = strData.Length;
				if (nCount > maxCount)	{
					strData = strData.Substring(0, maxCount);
					nCount = maxCount;
				}

				nBarWidth = AdjustWidth(nCount);
				try
				{
					pictureBoxPartName.Image = barcode.Encode(TYPE.CODE39, strData, nBarWidth, nBarHeight);
				}
				catch (Exception ex)
				{
					pictureBoxPartName.Image = MakeErrorImage(barcode, strData, nBarWidth, nBarHeight);
				}
			}
			catch(Exception ex)
			{}
			try
			{
				if (pictureBoxPartName.Image != null)
				{
					pictureBoxPartName.Image.Save(pathName, System.Drawing.Imaging.ImageFormat.Jpeg);
				}
				return true;
			}
			catch(Exception ex)
			{}
			return false;
		}
		#endregion

		#region Event Handler
		/// <summary>
		/// Runs the whole output as soon as the form loads, using the state left by SetXmlJobName.
		/// </summary>
		private void FormMain_Load(object sender, System.EventArgs e)
		{
			try
			{	
				// Without parts or stack parts nothing is written and the form just closes.
				if (PartList.Count > 0 || StackPartList.Count > 0)
				{
					ReadSetting(XmlPartLabelSetting);
					if (false == AppendMode)
					{
						XmlDocument xmlOutDoc = new XmlDocument();
						xmlOutDoc.XmlResolver = null;
						// A separate report gets a fresh document with an XML declaration, the
						// job's stylesheet instruction and a report root element.
						xmlOutDoc.AppendChild(xmlOutDoc.CreateProcessingInstruction("xml", "version=\"1.0\" encoding=\"UTF-8\""));
						xmlOutDoc.AppendChild(xmlOutDoc.CreateProcessingInstruction("xml-stylesheet", StyleSheetName));
						XmlNode rootNode = xmlOutDoc.CreateElement("report");
						xmlOutDoc.AppendChild(rootNode);

						string rptName = XmlJobFileName;
						// For example, "C:\jobs\A1.xml" gives "C:\jobs\A1-BarCode.xml".
						rptName = rptName.Substring(0, rptName.LastIndexOf('.'));
						rptName = rptName + "-BarCode.xml";
						OutputBarcode(xmlOutDoc, xmlOutDoc.DocumentElement);
						xmlOutDoc.Save(rptName);
						// Xml -> PDF 변환
						ConvertXmlToPDF convert = new ConvertXmlToPDF();
						// Conversion runs after the save because it is given the report's file
						// path.
						convert.MakePDF(rptName, false, false);
						// Xml 파일에 ... 반영함
						xmlOutDoc.Load(XmlJobFileName);
						// The same document object is reloaded from the job file, and the report
						// path is recorded in it under xml_barcode_report.
						XmlNode node1 = xmlOutDoc.CreateElement("xml_barcode_report");
						node1.InnerText = rptName;
						xmlOutDoc.DocumentElement.AppendChild(node1);
						// NC file and next-operation barcodes are added only when there are parts.
						if (PartList.Count > 0)
							OutputBarcodeEx(xmlOutDoc, xmlOutDoc.DocumentElement);
                        xmlOutDoc.Save(XmlJobFileName);
					}	else	{
						XmlDocument xmlDoc = new XmlDocument();
						xmlDoc.XmlResolver = null;
						xmlDoc.Load(XmlJobFileName);
						// In append mode the label entries are written straight into the loaded
						// job document.
						OutputBarcode(xmlDoc, xmlDoc.DocumentElement);
						if (PartList.Count > 0)
							OutputBarcodeEx(xmlDoc, xmlDoc.DocumentElement);
						xmlDoc.Save(XmlJobFileName);
					}
					// Only the part list is cleared here; the stack, sheet and NC lists keep their
					// contents.
					PartList.Clear();
				}
			}
			catch(Exception ex)
			{
				// Any error is shown in a message box, and the form closes either way.
				System.Windows.Forms.MessageBox.Show(ex.Message);
			}
			this.Close();			
		}
		#endregion

		private void button1_Click(object sender, System.EventArgs e)
		{
		
		}
	}
}
