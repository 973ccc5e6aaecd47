/*
 * Holds one part record read from an XML part element, formats its size and picture path, and
 * compares two records. ReadPartNode fills the fields from child elements matched by name, so the
 * formatting and comparison methods see only empty strings or zero until it has run. Child
 * elements with unrecognised names are ignored.
 */
using System;
using System.Data.OleDb;
using System.Windows.Forms;
using System.Xml;

namespace IxdaLin
{
    class NestedPart
    {
        public string Size = "";
        public string DueDate = "";
        public string PartName = "";
        public string JpgPath = "";
        public string WoNumber = "";
        public string Thickness = "";
        public int Quantity = 0;
        
        public string GetPartSizeInfo()
        {
            return Size + " x " + Thickness;
        }

        public void ReadPartNode( XmlNode node)
        {
            foreach (XmlNode part_node in node.ChildNodes)
            {
                if (part_node.Name == "prt_name")
                {
                    string strName = part_node.InnerText;
                    int iDotPos = strName.LastIndexOf('.');
                    // Strips a trailing ".prt" or ".PRT" only when the dot is not the first
                    // character and is followed by exactly three characters. For example,
                    // "bracket.prt" has length 11 and its last dot at index 7, so 7 + 4 = 11 and
                    // PartName becomes "bracket", while "a.prt.txt" is kept whole.
                    if (iDotPos > 0 && strName.Length > 4 && iDotPos + 4 == strName.Length)
                    {
                        string strSuffix = strName.Substring(iDotPos, 4);
                        if (strSuffix == ".prt" || strSuffix == ".PRT")
                        {
                            this.PartName = strName.Substring(0, iDotPos);
                        }
                        else
                        {
                            this.PartName = part_node.InnerText;
                        }
                    }
                    else
                    {
                        this.PartName = part_node.InnerText;
                    }
                }
                else if (part_node.Name == "quantity")
                {
                    string strNumber = part_node.InnerText;
                    char[] sep = new char[] { '/', '\\' };
                    // Keeps only the text before the first slash or backslash, so "5/10" gives a
                    // quantity of 5. int.Parse throws if that piece is not an integer.
                    string[] ss = strNumber.Split(sep);
                    if( ss.Length > 0)
                        this.Quantity = int.Parse(ss[0]);
                }
                else if (part_node.Name == "due_date")
                {
                    this.DueDate = part_node.InnerText;
                }
                else if (part_node.Name == "wo_number")
                {
                    this.WoNumber = part_node.InnerText;
                }
                else if( part_node.Name == "size" )
                {
                    string strSize = part_node.InnerText;
                    char[] sep = new char[]{'x'};
                    // Splits on lowercase 'x' only, so "100x 200" becomes "100 x 200". Text with
                    // no 'x' or with more than one is kept unchanged.
                    string[] ss = strSize.Split(sep);
                    if( ss.Length == 2 )
                        this.Size = ss[0].Trim() +" x "+ss[1].Trim();
                    else
                        this.Size = part_node.InnerText;

                }
                else if (part_node.Name == "pic_info")
                {
                    this.JpgPath = part_node.InnerText;
                }
                else if( part_node.Name == "thickness")
                {
                    this.Thickness = part_node.InnerText.Trim();
                }
            }
        }

        public string GetPartJpgPath(string strFolder)
        {
            // Any backslash makes the value count as a full path. Otherwise the name is appended
            // directly to strFolder, so strFolder must already end with a separator.
            if ( this.JpgPath.LastIndexOf('\\') != -1)
                return this.JpgPath;
            else
                return strFolder + this.JpgPath;
        }

        /// <summary>
        /// Quantity and JpgPath are not compared.
        /// </summary>
        public bool IsSamePart(NestedPart part)
        {
            if(    this.PartName == part.PartName
                && this.WoNumber == part.WoNumber
                && this.DueDate == part.DueDate
                && this.Size == part.Size
                && this.Thickness == part.Thickness
                )
                return true;
            else
                return false;
        }
    }
}
