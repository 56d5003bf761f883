/*
 * Command keeps an enabled flag and runs its OnExecute handlers only while the flag is set.
 * Setting CanExecute to a different value raises PropertyChanged and then the CanExecute_Changed
 * hook. UICommand binds a command to a ToolStripItem: a click on the item calls Execute, and the
 * item's Enabled follows CanExecute.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;

namespace BelsaNex.Util
{
	public class Command : INotifyPropertyChanged
	{
		/// <summary>
		/// The name of the property that is changed when the command is
		/// enabled/disabled.
		/// </summary>
		public const string CanExecute_PropertyName = "CanExecute";

		private string _name;
		/// <summary>
		/// Commands start enabled.
		/// </summary>
		private bool _canExecute = true;

		public Command(string name)
		{
			_name = name;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public string Name
		{
			get { 
				return _name; 
			}
		}

		public bool CanExecute
		{
			get
			{
				return _canExecute;
			}
			set 
			{
				if (_canExecute != value)
				{
					_canExecute = value;
					OnPropertyChanged(new PropertyChangedEventArgs(CanExecute_PropertyName));
					CanExecute_Changed();
				}
			}
		}

		protected void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, e);
			}
		}

		public delegate void dlgSimple();
		public event dlgSimple OnExecute;

		protected virtual void CanExecute_Changed()
		{
		}

		/// <summary>
		/// Executes the command if allowed.
		/// </summary>
		public virtual void Execute()
		{
			// The check lives here, so direct callers are blocked too, not only clicks.
			if (!CanExecute)
				return;

			if (OnExecute != null)
				OnExecute();
		}
	}


	public class UICommand<T> : Command, IDisposable where T : System.Windows.Forms.ToolStripItem
	{
		private T _stripItem;

		public T StripItem
		{
			get
			{
				return _stripItem;
			}
		}
	
		public UICommand(string name, T stripItem)
			: base(name)
		{
			_stripItem = stripItem;
			WireUpControl();
			// The setter has not run yet, so this call sets the item's Enabled from the initial
			// true.
			CanExecute_Changed();
		}

		#region IDisposable Members

		/// <summary>
		/// Explicit implementation, so it can only be called through an IDisposable reference.
		/// </summary>
		void IDisposable.Dispose()
		{
			UnWireUpControl();
		}

		protected override void CanExecute_Changed()
		{
			if (_stripItem == null)
				return;

			_stripItem.Enabled = CanExecute;
		}

		#endregion

		protected void WireUpControl()
		{
			if (_stripItem == null)
				return;

			// Removing first means a repeated call still leaves one handler, so one click executes
			// once.
			UnWireUpControl();
			_stripItem.Click += new EventHandler(Control_Click);
		}

		public void UnWireUpControl()
		{
			if (_stripItem == null)
				return;

			_stripItem.Click -= new EventHandler(Control_Click);
		}

		void Control_Click(object sender, EventArgs e)
		{
			Execute();
		}
	}
}
