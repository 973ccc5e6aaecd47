/*
 * A Windows Forms window lets the user pick an XML report file and convert it to PDF output. The
 * browse handler stores the chosen path in a field and shows it in a read-only text box. The PDF
 * button hands that stored path to a ConvertXmlToPDF instance. If conversion succeeds and the
 * checkbox is ticked, the same instance then deletes the job files. Results and errors appear in
 * message boxes, so browsing must come before converting.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace IxdaLin
{
    /// <summary>
    /// convert the xml to individual pdf files
    /// </summary>
    public class Form1 : Form
    {
        /// <summary>
        /// primary constructor
        /// </summary>
        public Form1()
        {
            InitializeComponent();
        }

        /// <summary>
        /// convert the xml to individual pdf files
        /// </summary>
        /// <param name="sender">the type of parameter that contains event data</param>
        /// <param name="e">use the parameter that contains event data</param>
        private void buttonPDF_Click(object sender, EventArgs e)
        {
            try
            {
                ConvertXmlToPDF converter = new ConvertXmlToPDF();

                // The boolean result of MakePDF alone chooses between the success and failure
                // branches. Both flags are passed as fixed values.
                if (converter.MakePDF(this.mainFileName, false, true))
                {
                    if (this.checkBoxDeleteFiles.Checked)
                    {
                        // Deletion happens only after a successful conversion, so a failed run
                        // leaves its input files in place.
                        converter.DeleteXmlJobFile(this.mainFileName, false);
                    }
                    MessageBox.Show("Converting succeeded!");
                }
                else
                    MessageBox.Show("Converting failed!");
            }
            catch (Exception ex)
            {
                // Any exception from conversion or deletion is caught here and only its message is
                // shown, so the form stays open.
                MessageBox.Show(ex.Message);
            }
            finally
            {
                // A garbage collection is forced after every click, whether the conversion
                // succeeded, failed or threw.
                GC.Collect();
            }
        }

        /// <summary>
        /// select the xml text file/directory
        /// </summary>
        /// <param name="sender">the type of parameter that contains event data</param>
        /// <param name="e">use the parameter that contains event data</param>
        private void buttonMainBrowse_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "FW XML Report Files | *.xml";
            dlg.Title = "Open FabriWIN XML Report File";
            // Several files can be selected, but only FileName, the first selection, is used
            // below.
            dlg.Multiselect = true;

            if (dlg.ShowDialog() == DialogResult.OK)
            {
                this.textBoxMainXMLFilePath.Text = dlg.FileName;
                // The PDF handler reads this field, not the text box.
                this.mainFileName = dlg.FileName;
            }

            // The dialog is disposed whether or not the user confirmed a selection.
            dlg.Dispose();
        }

        #region Variables

        /// <summary>
        /// filename of main xml to convert
        /// </summary>
        private string mainFileName;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Button buttonPDF;
        private System.Windows.Forms.TextBox textBoxMainXMLFilePath;
        private System.Windows.Forms.Button buttonMainBrowse;
        private System.Windows.Forms.CheckBox checkBoxDeleteFiles;

        #endregion

        #region Methods

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(Form1));
            this.buttonPDF = new System.Windows.Forms.Button();
            this.textBoxMainXMLFilePath = new System.Windows.Forms.TextBox();
            this.buttonMainBrowse = new System.Windows.Forms.Button();
            this.checkBoxDeleteFiles = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // buttonPDF
            // 
            this.buttonPDF.Location = new System.Drawing.Point(163, 45);
            this.buttonPDF.Name = "buttonPDF";
            this.buttonPDF.Size = new System.Drawing.Size(135, 23);
            this.buttonPDF.TabIndex = 0;
            this.buttonPDF.Text = "Make PDF Report";
            this.buttonPDF.UseVisualStyleBackColor = true;
            this.buttonPDF.Click += new System.EventHandler(this.buttonPDF_Click);
            // 
            // textBoxMainXMLFilePath
            // 
            this.textBoxMainXMLFilePath.Location = new System.Drawing.Point(13, 13);
            this.textBoxMainXMLFilePath.Name = "textBoxMainXMLFilePath";
            this.textBoxMainXMLFilePath.ReadOnly = true;
            this.textBoxMainXMLFilePath.Size = new System.Drawing.Size(395, 20);
            this.textBoxMainXMLFilePath.TabIndex = 3;
            // 
            // buttonMainBrowse
            // 
            this.buttonMainBrowse.Location = new System.Drawing.Point(416, 11);
            this.buttonMainBrowse.Name = "buttonMainBrowse";
            this.buttonMainBrowse.Size = new System.Drawing.Size(33, 23);
            this.buttonMainBrowse.TabIndex = 4;
            this.buttonMainBrowse.Text = "...";
            this.buttonMainBrowse.UseVisualStyleBackColor = true;
            this.buttonMainBrowse.Click += new System.EventHandler(this.buttonMainBrowse_Click);
            // 
            // checkBoxDeleteFiles
            // 
            this.checkBoxDeleteFiles.AutoSize = true;
            this.checkBoxDeleteFiles.Location = new System.Drawing.Point(311, 49);
            this.checkBoxDeleteFiles.Name = "checkBoxDeleteFiles";
            this.checkBoxDeleteFiles.Size = new System.Drawing.Size(138, 17);
            this.checkBoxDeleteFiles.TabIndex = 5;
            this.checkBoxDeleteFiles.Text = "Delete XML && JPG Files";
            this.checkBoxDeleteFiles.UseVisualStyleBackColor = true;
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(461, 83);
            this.Controls.Add(this.checkBoxDeleteFiles);
            this.Controls.Add(this.buttonMainBrowse);
            this.Controls.Add(this.textBoxMainXMLFilePath);
            this.Controls.Add(this.buttonPDF);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "Form1";
            this.Text = "FabriWIN PDF Report Maker";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion


    }
}
