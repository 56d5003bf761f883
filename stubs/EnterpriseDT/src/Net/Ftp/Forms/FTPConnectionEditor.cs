// Stand-in for EnterpriseDT.Net.Ftp.Forms.FTPConnectionEditor (edtFTPnet/PRO), written from BelsaNex's
// callers.
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace EnterpriseDT.Net.Ftp.Forms
{
    /// <summary>
    /// A property grid over the connection showing the properties that <see cref="Properties"/>
    /// names, by category, with their descriptions.
    /// </summary>
    public class FTPConnectionEditor : PropertyGrid
    {
        #region Fields

        private SecureFTPConnection _connection;
        private FTPConnectionProperties _properties;

        #endregion

        public FTPConnectionEditor()
        {
            PropertySort = PropertySort.Categorized;
            ToolbarVisible = false;
            Properties = new FTPConnectionProperties();
        }

        /// <summary> Raised after the user changed a property, with the connection property's name. </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        #region Properties

        public SecureFTPConnection Connection
        {
            get { return _connection; }
            set
            {
                _connection = value;
                ShowConnection();
            }
        }

        /// <summary> The properties shown; later additions to it show at once. </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public FTPConnectionProperties Properties
        {
            get { return _properties; }
            set
            {
                if (_properties != null)
                {
                    _properties.Changed -= Properties_Changed;
                }
                _properties = value ?? new FTPConnectionProperties();
                _properties.Changed += Properties_Changed;
                ShowConnection();
            }
        }

        #endregion

        private void ShowConnection()
        {
            SelectedObject = (_connection != null) ? new ConnectionView(_connection, _properties) : null;
        }

        private void Properties_Changed(object sender, EventArgs e)
        {
            ShowConnection();
        }

        protected override void OnPropertyValueChanged(PropertyValueChangedEventArgs e)
        {
            base.OnPropertyValueChanged(e);
            PropertyDescriptor property = (e.ChangedItem != null) ? e.ChangedItem.PropertyDescriptor : null;
            if (property != null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(property.Name));
            }
        }

        /// <summary> The connection as the grid sees it: only the chosen properties. </summary>
        private sealed class ConnectionView : CustomTypeDescriptor
        {
            private readonly SecureFTPConnection _connection;
            private readonly FTPConnectionProperties _properties;

            public ConnectionView(SecureFTPConnection connection, FTPConnectionProperties properties)
                : base(TypeDescriptor.GetProvider(connection).GetTypeDescriptor(connection))
            {
                _connection = connection;
                _properties = properties;
            }

            public override PropertyDescriptorCollection GetProperties()
            {
                return _properties.Describe(_connection);
            }

            public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
            {
                return _properties.Describe(_connection);
            }

            /// <summary>
            /// The view itself: Mono's grid shows the owner's own properties when it is the
            /// connection, and the descriptors read and write the connection anyway.
            /// </summary>
            public override object GetPropertyOwner(PropertyDescriptor pd)
            {
                return this;
            }
        }
    }
}
