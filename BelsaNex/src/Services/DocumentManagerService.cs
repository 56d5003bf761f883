using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using System.IO;
using BelsaNex.Util;
using BelsaNex.Services;

namespace BelsaNex.Services
{
	/// <summary>
	/// Keeps the document factories keyed by extension, the open documents and the active document,
	/// and drives the New, Open, Save, SaveAs and Close menu commands.
	/// </summary>
	public class DocumentManagerService : IDocumentManager, IDisposable
	{
		#region Documents Extension data members
		Dictionary<string, IDocumentFactory> _documentFactories;
		List<IDocument> _openedDocuments = new List<IDocument>();
		IDocument _activeDocument;
		OpenFileDialog _openFileDialog;
		SaveFileDialog _saveFileDialog;
		IShellService _shellService;
		#endregion

		#region DocumentTypes Cached instance
		/// <summary>
		/// Gets a collection of document extensions (types)
		/// supported by the plugin at the document manager service.
		/// </summary>
		public ReadOnlyCollection<IDocumentType> DocumentTypes
		{
			get
			{
				// The array is sized to the factory count; the bound check keeps the copy inside
				// it.
				IDocumentType[] documentTypes = new IDocumentType[_documentFactories.Count];
				int i = 0;
				foreach (IDocumentFactory documentFactory in _documentFactories.Values)
				{
					if (i >= documentTypes.Length)
						break;
					documentTypes[i++] = documentFactory;
				}
				ReadOnlyCollection<IDocumentType> documentTypeCollection =
				   new ReadOnlyCollection<IDocumentType>(documentTypes);
				return documentTypeCollection;
			}
		}
		#endregion

		#region ActiveDocument Extension handling
		/// <summary>
		/// Gets the currently tracked active document.
		/// Updates Save and Close buttons enabling status on the shell UIs.
		/// </summary>
		private IDocument ActiveDocument
		{
			get
			{
				return _activeDocument;
			}
			set
			{
				// Every change of active document also switches Save, SaveAs and Close, so they
				// are enabled only while a document is active.
				_activeDocument = value;
				bool enable = _activeDocument != null;
				EnableCommand(ShellMenuExtentionSites.Save, enable);
				EnableCommand(ShellMenuExtentionSites.SaveAs, enable);
				EnableCommand(ShellMenuExtentionSites.Close, enable);
			}
		}
		#endregion

		/// <summary>
		/// Constructs the document manager instance.
		/// Initializes internal commands.
		/// </summary>
		public DocumentManagerService(IShellService shellService)
		{
			_shellService = shellService;
			// Hooked so that closing the shell can be cancelled while a document has unsaved
			// changes.
			_shellService.EventShellClosing += new FormClosingEventHandler(OnShellClosing);
			_documentFactories = new Dictionary<string, IDocumentFactory>(StringComparer.OrdinalIgnoreCase);
			_openFileDialog = new OpenFileDialog();
			_saveFileDialog = new SaveFileDialog();
			UICommand<ToolStripMenuItem> newCommand = _shellService.GetUICommand(
							ShellMenuExtentionSites.New);
			// Every command starts disabled; Register turns on New and Open once the first factory
			// arrives.
			newCommand.CanExecute = false;
			UICommand<ToolStripMenuItem> openCommand = _shellService.GetUICommand(
							ShellMenuExtentionSites.Open);
			openCommand.CanExecute = false;
			openCommand.OnExecute += new Command.dlgSimple(OnOpen);
			UICommand<ToolStripMenuItem> saveCommand = _shellService.GetUICommand(
							ShellMenuExtentionSites.Save);
			saveCommand.CanExecute = false;
			saveCommand.OnExecute += new Command.dlgSimple(OnSave);
			UICommand<ToolStripMenuItem> saveAsCommand = _shellService.GetUICommand(
							ShellMenuExtentionSites.SaveAs);
			saveAsCommand.CanExecute = false;
			saveAsCommand.OnExecute += new Command.dlgSimple(OnSaveAs);
			UICommand<ToolStripMenuItem> closeCommand = _shellService.GetUICommand(
							ShellMenuExtentionSites.Close);
			closeCommand.CanExecute = false;
			closeCommand.OnExecute += new Command.dlgSimple(OnClose);
		}

		~DocumentManagerService()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// Only the managed dialogs are released, and only on an explicit Dispose; the
			// finalizer does nothing more.
			if (disposing)
			{
				if (_openFileDialog != null)
					_openFileDialog.Dispose();
				if (_saveFileDialog != null)
					_saveFileDialog.Dispose();
			}
		}

		/// <summary>
		/// Enables/disables commands contained in the document interface commands.Administration.
		/// </summary>
		/// <param name="site"></param>
		void EnableCommand(ShellMenuExtentionSites site, bool enable)
		{
			UICommand<ToolStripMenuItem> cmdCommand = _shellService.GetUICommand(site);
			// A site with no command in the shell is skipped silently.
			if (cmdCommand != null)
				cmdCommand.CanExecute = enable;
		}

		#region IDocumentManager Members
		/// <summary>
		/// Registers a new document factory instance at the document manager service.
		/// The document factory instance is stored in an internal factories collection.
		/// Also the document factory is added to the New menu sub item DropDown list.
		/// The document factory Description is used as a DropDown item label text.
		/// The document factory Extension is used as open/save file dialog filter.
		/// </summary>
		/// <param name="documentFactory">An IDocumentFactory instance to register.</param>
		public void Register(IDocumentFactory documentFactory)
		{
			// Dictionary.Add throws on a repeated extension, so each extension can be registered
			// only once; extensions are compared without regard to case.
			_documentFactories.Add(documentFactory.Extension, documentFactory);
			// Each factory adds one "Description|*Extension" pair to the Open filter, e.g.
			// "Config|*.cfg".
			_openFileDialog.Filter = AppendFilter(_openFileDialog.Filter, documentFactory);
			ToolStripMenuItem newCommandMenuItem = _shellService.GetUICommand(
							ShellMenuExtentionSites.New).StripItem;
			NewDocumentEventHandler newDocumentEventHandler =
			   new NewDocumentEventHandler(this, documentFactory);
			ToolStripMenuItem newDocumentMenuItem = new ToolStripMenuItem(documentFactory.Description);
			newDocumentMenuItem.Image = documentFactory.DocumentImage;
			newDocumentMenuItem.Click += new EventHandler(newDocumentEventHandler.EventHandler);
			newCommandMenuItem.DropDown.Items.Add(newDocumentMenuItem);
			//this is the first document type registered, enable New drowdown menu
			if (_documentFactories.Count == 1)
			{
				// Runs only when the count first reaches one, so later registrations don't enable
				// the commands again.
				EnableCommand(ShellMenuExtentionSites.New, true);
				EnableCommand(ShellMenuExtentionSites.Open, true);
			}
		}

		/// <summary>
		/// Creates a new document using the IDocumentType contract interface.
		/// It calls the factory New method and initializes the document if the
		/// return value is not null.
		/// </summary>
		/// <param name="documentType">A document type. An IDocumentFactory supported type.</param>
		public void New(IDocumentType documentType)
		{
			IDocumentFactory documentFactory = (IDocumentFactory)documentType;
			IDocument document = documentFactory.New();
			if (document != null)
				InitializeDocument(document);
		}

		/// <summary>
		/// Hooks document events for activate/deactivate documents.
		/// Adds the document instance to the internal opened document list.
		/// </summary>
		private void InitializeDocument(IDocument document)
		{
			document.DocumentActivated += new EventHandler(OnDocumentActivated);
			document.DocumentDeactivated += new EventHandler(OnDocumentDeactivated);
			_openedDocuments.Add(document);
			// A new or opened document becomes active at once, which enables Save, SaveAs and
			// Close.
			ActiveDocument = document;
		}
		#endregion

		#region Common dialog operations
		/// <summary>
		/// Validates that the passed filename is not null or string.Empty.
		/// </summary>
		bool ValidateFilePath(string fileName)
		{
			return (fileName != null) && (fileName != string.Empty);
		}

		/// <summary>
		/// Saves the document to disk.
		/// </summary>
		/// <param name="document">The document to save.</param>
		/// <param name="fileName">The file path to save the document to.</param>
		/// <returns>True when the document was saved.</returns>
		bool Save(IDocument document, string fileName)
		{
			_shellService.ShowLogMessage(EventSeverityLevel.Info, string.Format(
							"Saving [{0}]..", fileName));
			// No path means SaveAs: the dialog filter is rebuilt for the document's type only.
			if (!ValidateFilePath(fileName))
			{
				_saveFileDialog.Filter = AppendFilter("", document.DocumentType);
				if (_saveFileDialog.ShowDialog() == DialogResult.OK)
					fileName = _saveFileDialog.FileName;
			}
			bool saved = false;
			if (ValidateFilePath(fileName))
			{
				try
				{
					document.Save(fileName);
					saved = true;
				}
				catch (Exception ex)
				{
					_shellService.ShowLogMessage(EventSeverityLevel.Error, string.Format(
									"Error [{0}] while saving file [{1}].", ex.Message, fileName));
				}
			}
			// Logged and reported only when the document was really saved.
			if (saved)
				_shellService.ShowLogMessage(EventSeverityLevel.Info, string.Format("{0} saved.", fileName));
			return saved;
		}
		#endregion

		#region Documents Extension operations
		/// <summary>
		/// Appends a filter line for the specified document extension.
		/// </summary>
		/// <param name="filter"></param>
		/// <param name="extension"></param>
		/// <returns>A new filter string with the description and extension passed
		/// as new filter.</returns>
		static string AppendFilter(string filter, IDocumentType extension)
		{
			// Pairs are separated by '|', so nothing is put in front of the first one.
			if (!string.IsNullOrEmpty(filter))
				filter += '|';
			filter += extension.Description + '|' + '*' + extension.Extension;
			return filter;
		}

		/// <summary>
		/// Ask wether to save changes to the passed document, if so it calls Save.
		/// </summary>
		/// <returns>True id the check is complete and a new close/save can proceed.</returns>
		bool CheckSaveChanges(IDocument document)
		{
			if (document == null)
				return true;
			bool cancel = true;
			// A new document, whose FileName is still null, is asked about too; Yes brings up the
			// Save As dialog for it.
			if (document.IsModified())
			{
				string text = string.Format("There are unsaved changes in document [{0}].\r\n" +
								"Save changes?", document.FileName ?? "New");
				string caption = Application.ProductName;
				MessageBoxButtons buttons = MessageBoxButtons.YesNoCancel;
				MessageBoxIcon icon = MessageBoxIcon.Question;
				DialogResult result =
								  MessageBox.Show(null, text, caption, buttons, icon);
				// Yes continues only if the document was saved; No continues without saving;
				// Cancel stops the close.
				if (result == DialogResult.Yes)
					cancel = Save(document, document.FileName);
				else if (result == DialogResult.Cancel)
					cancel = false;
			}
			return cancel;
		}

		/// <summary>
		/// Checks for unsaved changes before closing the active document.
		/// </summary>
		void CloseCurrentDocument()
		{
			if (ActiveDocument == null)
				return;
			// The document stays open and active when the user cancels the save prompt.
			if (!CheckSaveChanges(ActiveDocument))
				return;
			_openedDocuments.Remove(ActiveDocument);
			ActiveDocument.Close();
			ActiveDocument = null;
		}
		#endregion

		#region Document Commands Event Handlers
		/// <summary>
		/// Checks for unsaved changes of the opened documents to cancel
		/// the shell FormClosingEvent by setting EventArgs.Cancel property value.
		/// </summary>
		public void OnShellClosing(object sender, FormClosingEventArgs eventArgs)
		{
			foreach (IDocument document in _openedDocuments)
			{
				// The first document whose check fails cancels the shell close and stops asking
				// about the rest.
				bool cancel = !CheckSaveChanges(document);
				if (cancel)
				{
					eventArgs.Cancel = true;
					break;
				}
			}
		}

		/// <summary>
		/// Opens a file selected by the user in the standard file Open dialog.
		/// </summary>
		public void OnOpen()
		{
			if (_openFileDialog.ShowDialog() != DialogResult.OK)
				return;
			string fileName = _openFileDialog.FileName;
			string extension = Path.GetExtension(fileName);

			_shellService.ShowLogMessage(EventSeverityLevel.Info, string.Format(
							"Opening [{0}]..", fileName));

			// A file whose extension has no registered factory is reported, not opened.
			IDocumentFactory documentFactory;
			if (!_documentFactories.TryGetValue(extension, out documentFactory))
			{
				_shellService.ShowLogMessage(EventSeverityLevel.Error, string.Format(
								"No document type is registered for [{0}].", fileName));
				return;
			}
			IDocument newDocument = null;
			try
			{
				newDocument =
				   documentFactory.Open(fileName);
			}
			catch (Exception exception)
			{
				_shellService.ShowLogMessage(EventSeverityLevel.Error, string.Format(
								"Error [{0}] while opening [{1}].", exception.Message, fileName));
			}
			// A factory that throws or returns null both end with the final error log entry.
			if (newDocument != null)
			{
				InitializeDocument(newDocument);

				_shellService.ShowLogMessage(EventSeverityLevel.Info, string.Format(
								"Opened [{0}].", fileName));
				return;
			}
			_shellService.ShowLogMessage(EventSeverityLevel.Error, string.Format(
							"Error while opening [{0}].", fileName));
		}

		/// <summary>
		/// Closes current active document.
		/// </summary>
		public void OnClose()
		{
			CloseCurrentDocument();
		}

		/// <summary>
		/// Saves the current active document by calling its Save method.
		/// </summary>
		public void OnSave()
		{
			if (ActiveDocument != null)
				Save(ActiveDocument, ActiveDocument.FileName);
		}

		/// <summary>
		/// Internal helper to implement the SaveAs command.
		/// </summary>
		public void OnSaveAs()
		{
			// A null path always brings up the save dialog.
			Save(ActiveDocument, null);
		}
		#endregion

		#region Opened Document Event Handlers to track current ActiveDocument
		/// <summary>
		/// Unique place in the document manager service, where active document is updated.
		/// </summary>
		void OnDocumentActivated(object sender, EventArgs e)
		{
			IDocument activatedDocument = sender as IDocument;
			if (activatedDocument == null)
				return;
			ActiveDocument = activatedDocument;
		}

		/// <summary>
		/// Unique place in the document manager service, where active document is nullified.
		/// </summary>
		void OnDocumentDeactivated(object sender, EventArgs e)
		{
			IDocument deactivatedDocument = sender as IDocument;
			// Deactivation clears the active document only if it is the one being deactivated, so
			// a later activation isn't undone.
			if (ActiveDocument == deactivatedDocument)
				ActiveDocument = null;
		}
		#endregion

		/// <summary>
		/// Binds one document type to its New menu item so the click creates a document of that
		/// type.
		/// </summary>
		class NewDocumentEventHandler
		{
			DocumentManagerService _documentManager;
			IDocumentType _documentType;

			public NewDocumentEventHandler(DocumentManagerService documentManager, IDocumentType documentType)
			{
				_documentManager = documentManager;
				_documentType = documentType;
			}

			public void EventHandler(object sender, EventArgs e)
			{
				_documentManager.New(_documentType);
			}
		}
	}
}
