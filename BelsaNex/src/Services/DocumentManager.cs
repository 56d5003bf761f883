/*
 * Describes the document model. A factory doubles as its document type and creates new or opened
 * documents. Each document reports its type, file name and modified state, and raises activation
 * events. The manager registers factories, lists the types read-only and creates a document from a
 * type.
 */
using System;
using System.Collections.ObjectModel;
using BelsaNex.Util;
using System.Windows.Forms;

namespace BelsaNex.Services
{
    public interface IDocumentType
    {
        string Description { get; }
        string Extension { get; }
        System.Drawing.Image DocumentImage { get; }
    }

    public interface IDocumentFactory : IDocumentType
    {        
        IDocument New();
        IDocument Open(string fileName);
    }

    public interface IDocument
    {
        event EventHandler DocumentActivated;
        event EventHandler DocumentDeactivated;

        IDocumentType DocumentType { get; }
        string FileName { get; }
        void Save(string fileName);
        bool IsModified();
        void Close();
    }

    public interface IDocumentManager
    {
        ReadOnlyCollection<IDocumentType> DocumentTypes { get; }        
        void Register(IDocumentFactory documentFactory);        
        void New(IDocumentType documentType);        
    
    }
    
}
