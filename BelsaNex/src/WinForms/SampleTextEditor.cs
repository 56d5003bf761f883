/*
 * Plain text editor that shows file content in a RichTextBox, reading and writing it as UTF-8. The
 * base class opens or creates the file and passes the stream to the Open and Save overrides here.
 * Every edit raises TextChanged, which marks the document modified, and the base shows that in the
 * window title.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using BelsaNex.Services;

namespace BelsaNex.WinForms
{
    public class SampleTextEditor : DocumentEditorBase
    {
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.RichTextBox _rtb;

        public SampleTextEditor(
           IShellService shellService, ISampleTextEditorDocumentType docType)
           : base(shellService, docType)
        {
            // Runs after the base constructor has built the form and set the title, and adds the
            // text box to it.
            InitializeComponent();
        }

        protected override void Open(Stream stream)
        {
            // The buffer is sized from stream.Length, which needs a stream that knows its length,
            // such as the FileStream the base opens.
            byte[] fileContent = new byte[stream.Length];
            // Read may return fewer bytes than asked, so it is called until the stream ends.
            int length = 0, count;
            while (length < fileContent.Length && (count = stream.Read(fileContent, length, fileContent.Length - length)) > 0)
                length += count;
            // Only the bytes actually read are decoded, so a short read adds no trailing zero
            // characters.
            _rtb.Text = new UTF8Encoding().GetString(
                fileContent, 0, length);
            // Assigning _rtb.Text raised TextChanged and set the flag, so it is reset afterwards.
            IsModified = false;
        }

        protected override void Save(Stream stream)
        {
            // GetBytes writes no byte-order mark, only the encoded text.
            byte[] fileContent = new UTF8Encoding().GetBytes(_rtb.Text);
            stream.Write(fileContent, 0, fileContent.Length);
        }

        protected override void AfterClose()
        {
            // Clearing the text raises TextChanged, so the closed document is marked unmodified
            // after it.
            _rtb.Text = "";
            IsModified = false;
        }

        private void _rtb_TextChanged(object sender, EventArgs e)
        {
            // Any edit marks the document as unsaved; Open and AfterClose clear the mark after
            // setting the text.
            IsModified = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this._rtb = new System.Windows.Forms.RichTextBox();
            this.SuspendLayout();
            // 
            // _rtb
            // 
            this._rtb.Dock = System.Windows.Forms.DockStyle.Fill;
            this._rtb.Location = new System.Drawing.Point(0, 0);
            this._rtb.Name = "_rtb";
            this._rtb.Size = new System.Drawing.Size(292, 266);
            this._rtb.TabIndex = 0;
            this._rtb.Text = "";
            this._rtb.TextChanged += new System.EventHandler(this._rtb_TextChanged);
            // 
            // SampleTextEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Controls.Add(this._rtb);
            this.Name = "XmlEditor";
            this.Text = "XmlEditor";
            this.ResumeLayout(false);
        }
    }
}
