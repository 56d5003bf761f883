/*
 * Base Windows Forms window for one editable document, exposed to the shell through IDocument.
 * Subclasses override Open(Stream), Save(Stream) and AfterClose to handle the content. The base
 * opens or creates the file, keeps the file name and modified flag, and rebuilds the window title
 * whenever either changes. Form activation events are raised again as DocumentActivated and
 * DocumentDeactivated. Closing the form reports it to the shell service.
 */
using System;
using System.IO;
using System.Windows.Forms;
using BelsaNex.Services;

namespace BelsaNex.WinForms
{
    public class DocumentEditorBase
        : Form, IDocument
    {
        private IShellService _shellService;
        private IDocumentType _docType;
        private string _fileName;
        private bool _isModified;
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Both events start with an empty handler, so they can be raised without a null check.
        /// </summary>
        public event EventHandler DocumentActivated = (a, b) => { };
        public event EventHandler DocumentDeactivated = (a, b) => { };

        public DocumentEditorBase()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the form is built before the first title is
        /// set from docType.
        /// </summary>
        public DocumentEditorBase(IShellService shellService, IDocumentType docType)
            : this()
        {
            _shellService = shellService;
            _docType = docType;
            UpdateTitle();
        }

        protected string FileName
        {
            get { return _fileName; }
            set
            {
                // The title is rebuilt only when the value actually changes.
                if (_fileName != value)
                {
                    _fileName = value;
                    UpdateTitle();
                }
            }
        }

        protected bool IsModified
        {
            get { return _isModified; }
            set
            {
                if (_isModified != value)
                {
                    _isModified = value;
                    UpdateTitle();
                }
            }
        }

        private void UpdateTitle()
        {
            // For example, a modified document of type "Text" saved as "a.txt" gets the title
            // "*Text|a.txt". An unmodified, never-saved one gets "Text|New".
            Text = String.Format(
                "{0}{1}|{2}",
                IsModified ? "*" : "",
                _docType.Description,
                FileName != null ? FileName : "New");
        }

        public void Open(string fileName)
        {
            // FileName is set before the file is read, so the title already shows it even if
            // reading throws.
            FileName = fileName;
            // FileMode.Open throws if the file does not exist. The stream is disposed once the
            // subclass has finished reading it.
            using (Stream stream =
                File.Open(FileName, FileMode.Open, FileAccess.Read))
                Open(stream);
        }

        protected virtual void Open(Stream stream)
        {
        }

        protected virtual void Save(Stream stream)
        {
        }

        #region IDocument Members

        IDocumentType IDocument.DocumentType
        {
            get { return _docType; }
        }

        string IDocument.FileName
        {
            get { return FileName; }

        }

        void IDocument.Save(string fileName)
        {
            // FileMode.Create creates the file or truncates an existing one. IsModified is cleared
            // only if Save(stream) returns without throwing.
            FileName = fileName;
            using (Stream stream = File.Open(
                fileName, FileMode.Create, FileAccess.Write))
            {
                Save(stream);
                IsModified = false;
            }
        }

        bool IDocument.IsModified()
        {
            return IsModified;
        }

        void IDocument.Close()
        {
            // The setter rebuilds the title only on a change, so UpdateTitle is also called
            // directly for the case where FileName was already null.
            FileName = null;
            UpdateTitle();
            AfterClose();
        }

        #endregion

        protected virtual void AfterClose()
        {
        }

        private void DocumentEditorBase_Activated(object sender, EventArgs e)
        {
            DocumentActivated(sender, e);
        }

        private void DocumentEditorBase_Deactivate(object sender, EventArgs e)
        {
            DocumentDeactivated(sender, e);
        }

        private void DocumentEditorBase_FormClosed(
            object sender, FormClosedEventArgs e)
        {
            // The file name is cleared before the shell service is told the form has closed.
            FileName = null;
            _shellService.OnChildFormClosed(this);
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
            this.SuspendLayout();
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(292, 266);
            this.Name = "DocumentEditorBase";
            this.Text = "DocumentEditorBase";
            this.Deactivate += new System.EventHandler(this.DocumentEditorBase_Deactivate);
            this.Activated += new System.EventHandler(this.DocumentEditorBase_Activated);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.DocumentEditorBase_FormClosed);
            this.ResumeLayout(false);
        }
    }
}
