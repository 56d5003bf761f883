using System.Drawing;
using BelsaNex.Properties;
using BelsaNex.Services;

namespace BelsaNex.WinForms
{
    /// <summary>
    /// The plain text document type that SampleTextEditor edits.
    /// </summary>
    public interface ISampleTextEditorDocumentType : IDocumentType
    {
    }

    /// <summary>
    /// Creates text documents: each opens in its own SampleTextEditor in the shell.
    /// </summary>
    public class SampleTextEditorDocumentFactory : ISampleTextEditorDocumentType, IDocumentFactory
    {
        IShellService _shellService;

        public SampleTextEditorDocumentFactory(IShellService shellService)
        {
            _shellService = shellService;
        }

        #region IDocumentType Members
        public string Description
        {
            get { return "Text document"; }
        }

        public string Extension
        {
            get { return ".txt"; }
        }

        public Image DocumentImage
        {
            get { return Resources.TechNode; }
        }
        #endregion

        #region IDocumentFactory Members
        public IDocument New()
        {
            SampleTextEditor editor = new SampleTextEditor(_shellService, this);
            _shellService.OpenForm(editor);
            return editor;
        }

        /// <summary>
        /// A file that cannot be read throws, and no editor is left behind.
        /// </summary>
        public IDocument Open(string fileName)
        {
            SampleTextEditor editor = new SampleTextEditor(_shellService, this);
            try
            {
                editor.Open(fileName);
            }
            catch
            {
                editor.Dispose();
                throw;
            }
            _shellService.OpenForm(editor);
            return editor;
        }
        #endregion
    }
}
