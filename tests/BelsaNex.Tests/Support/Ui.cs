using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;

namespace BelsaNex.Tests.Support
{
    /// <summary>
    /// Runs test code on one UI thread with a running message loop, as the program runs, so
    /// forms, timers, Invoke and modal dialogs behave as they do there.
    /// </summary>
    public static class Ui
    {
        static readonly Control _invoker;

        static Ui()
        {
            using (var ready = new ManualResetEventSlim())
            {
                Control invoker = null;
                var thread = new Thread(() =>
                {
                    invoker = new Control();
                    invoker.CreateControl();
                    ready.Set();
                    Application.Run();
                }) { IsBackground = true, Name = "UI" };
                thread.SetApartmentState(ApartmentState.STA);
                thread.Start();
                ready.Wait();
                _invoker = invoker;
            }
        }

        public static T Run<T>(Func<T> func)
        {
            T result = default(T);
            Exception error = null;
            _invoker.Invoke(new Action(() =>
            {
                try { result = func(); }
                catch (Exception ex) { error = ex; }
            }));
            if (error != null)
                ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        public static void Run(Action action)
        {
            Run(() => { action(); return 0; });
        }

        /// <summary>
        /// Handles the UI's messages until the condition holds; false when the time ran out.
        /// </summary>
        public static bool WaitUntil(Func<bool> condition, int timeoutMilliseconds)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (!condition())
            {
                if (stopwatch.ElapsedMilliseconds > timeoutMilliseconds)
                    return false;
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// Clicks a check box as the user does: it toggles and raises Click.
        /// </summary>
        public static void Click(CheckBox checkBox)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(checkBox, new object[] { EventArgs.Empty });
        }

        public static IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control child in parent.Controls)
            {
                yield return child;
                foreach (Control grandChild in AllControls(child))
                    yield return grandChild;
            }
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        /// <summary>
        /// Shows the form, as a button only takes a click on a form that is shown, and clicks
        /// the button.
        /// </summary>
        public static void Click(Form form, string buttonName)
        {
            if (!form.Visible)
                form.Show();
            Find<Button>(form, buttonName).PerformClick();
        }
    }

    /// <summary>
    /// While alive (made on the UI thread), answers the message boxes and file dialogs that open:
    /// records each message box's text and answers it with Answer; types FileName into a file
    /// dialog and accepts it; hands other modal forms to OnDialog.
    /// </summary>
    public sealed class ModalAnswerer : IDisposable
    {
        static readonly FieldInfo _messageText = typeof(MessageBox).GetNestedType("MessageBoxForm", BindingFlags.NonPublic)
            .GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);

        readonly System.Windows.Forms.Timer _timer = new System.Windows.Forms.Timer { Interval = 100 };

        public readonly List<string> Messages = new List<string>();
        public DialogResult Answer = DialogResult.Yes;
        public string FileName;
        /// <summary> Called once for any other modal form that opens. </summary>
        public Action<Form> OnDialog;
        readonly HashSet<Form> _seen = new HashSet<Form>();

        public ModalAnswerer()
        {
            _timer.Tick += (sender, e) => AnswerOpenDialogs();
            _timer.Start();
        }

        public string AllMessages
        {
            get { return string.Join("\n", Messages); }
        }

        void AnswerOpenDialogs()
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
            {
                if (form.GetType() == _messageText.DeclaringType && form.Visible && form.DialogResult == DialogResult.None)
                {
                    Messages.Add((string)_messageText.GetValue(form));
                    form.DialogResult = Answer;
                }
                else if (form.GetType().FullName == "System.Windows.Forms.CommonDialog+DialogForm" && form.Visible && FileName != null)
                {
                    Ui.AllControls(form).OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = FileName;
                    Ui.AllControls(form).OfType<Button>().First(b => b.Text == "Save" || b.Text == "Open").PerformClick();
                }
                else if (form.Modal && form.Visible && OnDialog != null && _seen.Add(form))
                {
                    OnDialog(form);
                }
            }
        }

        public void Dispose()
        {
            _timer.Dispose();
        }
    }
}
