// Stand-in for EnterpriseDT.Net.Ftp.Forms.FTPController (edtFTPnet/PRO), written from BelsaNex's
// callers.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace EnterpriseDT.Net.Ftp.Forms
{
    /// <summary>
    /// Ties buttons to a connection: ConnectEventSource connects (a failure is shown in a message
    /// box), CloseEventSource closes, each enabled only when it can act.
    /// </summary>
    public class FTPController : Component
    {
        #region Fields

        private SecureFTPConnection _connection;
        private Control _connectEventSource;
        private Control _closeEventSource;

        #endregion

        #region Constructors

        public FTPController()
        {
            LoadDialog = new OpenFileDialog();
            SaveDialog = new SaveFileDialog();
        }

        public FTPController(IContainer container)
            : this()
        {
            container.Add(this);
        }

        #endregion

        #region Properties

        public SecureFTPConnection Connection
        {
            get { return _connection; }
            set
            {
                if (_connection != null)
                {
                    _connection.Connected -= Connection_StateChanged;
                    _connection.Closed -= Connection_StateChanged;
                }
                _connection = value;
                if (_connection != null)
                {
                    _connection.Connected += Connection_StateChanged;
                    _connection.Closed += Connection_StateChanged;
                }
                EnableEventSources();
            }
        }

        /// <summary> Clicking it connects. </summary>
        public Control ConnectEventSource
        {
            get { return _connectEventSource; }
            set
            {
                SetEventSource(ref _connectEventSource, value, ConnectEventSource_Click);
            }
        }

        /// <summary> Clicking it closes the connection. </summary>
        public Control CloseEventSource
        {
            get { return _closeEventSource; }
            set
            {
                SetEventSource(ref _closeEventSource, value, CloseEventSource_Click);
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public OpenFileDialog LoadDialog { get; private set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public SaveFileDialog SaveDialog { get; private set; }

        public string MostRecentFile { get; set; }

        /// <summary> Owner of the message boxes. </summary>
        public Form ParentForm { get; set; }

        #endregion

        #region Actions

        /// <summary> Connects; on failure tells the user and returns false. </summary>
        public bool Connect()
        {
            try
            {
                _connection.Connect();
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ParentForm, string.Format("Could not connect to {0}:\r\n{1}", _connection.ServerAddress, ex.Message),
                                Caption, MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        private string Caption
        {
            get { return (ParentForm != null) ? ParentForm.Text : Application.ProductName; }
        }

        #endregion

        #region Event handlers

        private void SetEventSource(ref Control field, Control value, EventHandler onClick)
        {
            if (field != null)
            {
                field.Click -= onClick;
            }
            field = value;
            if (field != null)
            {
                field.Click += onClick;
            }
            EnableEventSources();
        }

        private void EnableEventSources()
        {
            bool connected = (_connection != null) && _connection.IsConnected;
            if (_connectEventSource != null)
            {
                _connectEventSource.Enabled = (_connection != null) && !connected;
            }
            if (_closeEventSource != null)
            {
                _closeEventSource.Enabled = connected;
            }
        }

        private void ConnectEventSource_Click(object sender, EventArgs e)
        {
            if ((_connection != null) && !_connection.IsConnected)
            {
                Connect();
            }
        }

        private void CloseEventSource_Click(object sender, EventArgs e)
        {
            _connection?.Close();
        }

        private void Connection_StateChanged(object sender, FTPConnectionEventArgs e)
        {
            Control source = _connectEventSource ?? _closeEventSource;
            if (source != null)
            {
                FormsHelper.RunOnUI(source, EnableEventSources);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Connection = null;
                LoadDialog.Dispose();
                SaveDialog.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
