// Stand-in for EnterpriseDT.Net.Ftp.Forms.FTPStatusBar (edtFTPnet/PRO), written from BelsaNex's
// callers.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace EnterpriseDT.Net.Ftp.Forms
{
    /// <summary>
    /// The connection's state and, during a transfer, the file size, speed, percentage, time left,
    /// a progress bar and a stop button.
    /// </summary>
    public class FTPStatusBar : UserControl
    {
        #region Fields

        private SecureFTPConnection _connection;
        private bool _visibleWhenIdle = true;
        private bool _isTransferring;

        #endregion

        #region Constructor

        public FTPStatusBar()
        {
            StatusLabel = new Label { Dock = DockStyle.Fill, AutoEllipsis = true, TextAlign = ContentAlignment.MiddleLeft };
            FileSizeLabel = NewLabel(56);
            SpeedLabel = NewLabel(66);
            PercentageLabel = NewLabel(35);
            TimeLeftLabel = NewLabel(59);
            var stopImage = new Bitmap(7, 7);
            using (Graphics graphics = Graphics.FromImage(stopImage))
            {
                graphics.Clear(Color.DarkRed);
            }
            StopButton = new Button { Dock = DockStyle.Left, Width = 17, Image = stopImage };
            StopButton.Click += (sender, e) => _connection?.CancelTransfer();
            ProgressBar = new ProgressBar { Dock = DockStyle.Fill, Minimum = 0, Maximum = 100 };
            TransferPanel = new Panel { Dock = DockStyle.Right, Width = 332, Visible = false };
            TransferPanel.Controls.AddRange(new Control[] { ProgressBar, StopButton, TimeLeftLabel, PercentageLabel, SpeedLabel, FileSizeLabel });
            Controls.Add(StatusLabel);
            Controls.Add(TransferPanel);
            Height = 16;
        }

        private static Label NewLabel(int width)
        {
            return new Label { Dock = DockStyle.Left, Width = width, TextAlign = ContentAlignment.TopRight };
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
                    Unsubscribe(_connection);
                }
                _connection = value;
                if (_connection != null)
                {
                    _connection.Connected += Connection_StateChanged;
                    _connection.Closed += Connection_StateChanged;
                    _connection.Error += Connection_Error;
                    _connection.TransferProgress += Connection_TransferProgress;
                }
                ShowIdle(null);
            }
        }

        /// <summary> When false the bar is shown only while a transfer runs. </summary>
        [DefaultValue(true)]
        public bool VisibleWhenIdle
        {
            get { return _visibleWhenIdle; }
            set
            {
                _visibleWhenIdle = value;
                Visible = value || _isTransferring;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Label StatusLabel { get; private set; }

        /// <summary> Holds the transfer's labels, stop button and progress bar; shown during a transfer. </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Panel TransferPanel { get; private set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Label FileSizeLabel { get; private set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Label SpeedLabel { get; private set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Label PercentageLabel { get; private set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Label TimeLeftLabel { get; private set; }

        /// <summary> Cancels the running transfer. </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public Button StopButton { get; private set; }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ProgressBar ProgressBar { get; private set; }

        #endregion

        #region Display

        /// <summary> Replaces the designer's sample texts once the bar is shown. </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (!_isTransferring)
            {
                ShowIdle(null);
            }
        }

        private void ShowIdle(string status)
        {
            _isTransferring = false;
            TransferPanel.Visible = false;
            Visible = _visibleWhenIdle;
            bool connected = (_connection != null) && _connection.IsConnected;
            StatusLabel.Text = status ?? (connected ? "Connected to " + _connection.ServerAddress : "Not connected");
        }

        private void ShowProgress(FTPTransferProgressEventArgs progress)
        {
            string verb = progress.IsUpload ? "Upload" : "Download";
            if (progress.Finished)
            {
                ShowIdle((progress.Error == null) ? string.Format("{0}ed {1}", verb, progress.FileName) :
                         (progress.Error is OperationCanceledException) ? string.Format("{0} of {1} cancelled", verb, progress.FileName) :
                         string.Format("{0} of {1} failed: {2}", verb, progress.FileName, progress.Error.Message));
                return;
            }
            _isTransferring = true;
            Visible = true;
            TransferPanel.Visible = true;
            StatusLabel.Text = string.Format("{0}ing {1}", verb, progress.FileName);

            double seconds = progress.Elapsed.TotalSeconds;
            double speed = (seconds > 0) ? progress.Transferred / seconds : 0;
            bool sizeKnown = progress.Length > 0;
            int percent = sizeKnown ? (int)Math.Min(100, progress.Transferred * 100 / progress.Length) : 0;
            FileSizeLabel.Text = FormsHelper.FormatSize(sizeKnown ? progress.Length : progress.Transferred);
            SpeedLabel.Text = FormsHelper.FormatSize((long)speed) + "/s";
            PercentageLabel.Text = sizeKnown ? percent + "%" : "";
            TimeLeftLabel.Text = (sizeKnown && (speed > 0)) ?
                TimeSpan.FromSeconds(Math.Ceiling((progress.Length - progress.Transferred) / speed)).ToString(@"hh\:mm\:ss") : "";
            ProgressBar.Value = percent;
        }

        #endregion

        #region Event handlers

        private void Connection_StateChanged(object sender, FTPConnectionEventArgs e)
        {
            FormsHelper.RunOnUI(this, () => ShowIdle(null));
        }

        private void Connection_Error(object sender, FTPErrorEventArgs e)
        {
            FormsHelper.RunOnUI(this, () => StatusLabel.Text = "Error: " + e.Exception.Message);
        }

        private void Connection_TransferProgress(object sender, FTPTransferProgressEventArgs e)
        {
            // The progress object keeps changing on the transfer's thread: show a copy of it.
            var copy = new FTPTransferProgressEventArgs(e.IsUpload, e.FileName)
            {
                Length = e.Length,
                Transferred = e.Transferred,
                Elapsed = e.Elapsed,
                Finished = e.Finished,
                Error = e.Error,
            };
            FormsHelper.RunOnUI(this, () => ShowProgress(copy));
        }

        private void Unsubscribe(SecureFTPConnection connection)
        {
            connection.Connected -= Connection_StateChanged;
            connection.Closed -= Connection_StateChanged;
            connection.Error -= Connection_Error;
            connection.TransferProgress -= Connection_TransferProgress;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (_connection != null))
            {
                Unsubscribe(_connection);
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
