// Stand-in for EnterpriseDT.Net.Ftp.Forms.FTPConnectionProperties (edtFTPnet/PRO), written from
// BelsaNex's callers.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace EnterpriseDT.Net.Ftp.Forms
{
    /// <summary>
    /// Which connection properties an <see cref="FTPConnectionEditor"/> shows: categories, display
    /// names, descriptions and order. Names the connection does not have are not shown.
    /// </summary>
    public class FTPConnectionProperties
    {
        #region Fields

        private readonly bool _includeAll;
        private readonly List<Category> _categories = new List<Category>();
        private readonly List<Entry> _entries = new List<Entry>();

        #endregion

        /// <summary> Every browsable property, as the connection describes it. </summary>
        public FTPConnectionProperties()
            : this(true)
        {
        }

        /// <param name="includeAll">
        /// True: every browsable property of the connection, as it describes itself, besides the
        /// ones added. False: only the added ones.
        /// </param>
        public FTPConnectionProperties(bool includeAll)
        {
            _includeAll = includeAll;
        }

        /// <summary> Raised when a category or property is added. </summary>
        internal event EventHandler Changed;

        /// <param name="name"> Name used by AddProperty. </param>
        /// <param name="displayName"> Heading shown. </param>
        /// <param name="visible"> False hides the category's properties. </param>
        public void AddCategory(string name, string displayName, bool visible)
        {
            _categories.RemoveAll(c => c.Name == name);
            _categories.Add(new Category { Name = name, DisplayName = displayName, Visible = visible });
            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <param name="category"> Name given to AddCategory. </param>
        /// <param name="propertyName"> Name of the SecureFTPConnection property. </param>
        /// <param name="displayName"> Name shown. </param>
        /// <param name="description"> Help text shown below the grid. </param>
        /// <param name="visible"> False hides the property. </param>
        /// <param name="order"> Position within the category; -1 places it after the ordered ones. </param>
        public void AddProperty(string category, string propertyName, string displayName, string description, bool visible, int order)
        {
            _entries.RemoveAll(e => e.PropertyName == propertyName);
            _entries.Add(new Entry
            {
                Category = category,
                PropertyName = propertyName,
                DisplayName = displayName,
                Description = description,
                Visible = visible,
                Order = (order < 0) ? int.MaxValue : order,
            });
            Changed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary> The descriptors to show for a connection, in display order. </summary>
        internal PropertyDescriptorCollection Describe(SecureFTPConnection connection)
        {
            PropertyDescriptorCollection all = TypeDescriptor.GetProperties(connection, new Attribute[] { BrowsableAttribute.Yes });
            var shown = new List<PropertyDescriptor>();
            foreach (Entry entry in _entries.Where(e => e.Visible).OrderBy(e => CategoryIndex(e.Category)).ThenBy(e => e.Order))
            {
                PropertyDescriptor property = all.Find(entry.PropertyName, false);
                Category category = _categories.FirstOrDefault(c => c.Name == entry.Category);
                if ((property != null) && ((category == null) || category.Visible))
                {
                    shown.Add(new EditorPropertyDescriptor(connection, property, (category != null) ? category.DisplayName : entry.Category,
                                                           entry.DisplayName, entry.Description));
                }
            }
            if (_includeAll)
            {
                shown.AddRange(all.Cast<PropertyDescriptor>().Where(p => !_entries.Any(e => e.PropertyName == p.Name)));
            }
            return new PropertyDescriptorCollection(shown.ToArray());
        }

        private int CategoryIndex(string name)
        {
            int index = _categories.FindIndex(c => c.Name == name);
            return (index < 0) ? int.MaxValue : index;
        }

        #region Nested types

        private sealed class Category
        {
            public string Name;
            public string DisplayName;
            public bool Visible;
        }

        private sealed class Entry
        {
            public string Category;
            public string PropertyName;
            public string DisplayName;
            public string Description;
            public bool Visible;
            public int Order;
        }

        /// <summary>
        /// A property of one connection shown under another category, name and description; it
        /// always reads and writes that connection, whatever object the grid passes.
        /// </summary>
        private sealed class EditorPropertyDescriptor : PropertyDescriptor
        {
            private readonly SecureFTPConnection _connection;
            private readonly PropertyDescriptor _property;

            public EditorPropertyDescriptor(SecureFTPConnection connection, PropertyDescriptor property, string category, string displayName, string description)
                : base(property, new Attribute[] { new CategoryAttribute(category), new DisplayNameAttribute(displayName), new DescriptionAttribute(description) })
            {
                _connection = connection;
                _property = property;
            }

            public override Type ComponentType
            {
                get { return _property.ComponentType; }
            }

            public override bool IsReadOnly
            {
                get { return _property.IsReadOnly; }
            }

            public override Type PropertyType
            {
                get { return _property.PropertyType; }
            }

            public override bool CanResetValue(object component)
            {
                return _property.CanResetValue(_connection);
            }

            public override object GetValue(object component)
            {
                return _property.GetValue(_connection);
            }

            public override void ResetValue(object component)
            {
                _property.ResetValue(_connection);
            }

            public override void SetValue(object component, object value)
            {
                _property.SetValue(_connection, value);
            }

            public override bool ShouldSerializeValue(object component)
            {
                return _property.ShouldSerializeValue(_connection);
            }
        }

        #endregion
    }
}
