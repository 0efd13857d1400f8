// Stand-in for the maker's DSWebAppFramework, an HTML view host (a renderer, not rebuilt): the plain
// surface of one view, its own window when shown modal, and the prompt for a method's arguments.
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Windows.Forms;

namespace DSWebAppFramework.Common
{
    internal class DSViewSurface : Panel
    {
        private readonly DSView view;
        private readonly TextBox logBox;
        private readonly FlowLayoutPanel dialogs;
        private readonly Label progress;
        private int renderedCount;

        public DSViewSurface(DSView view)
        {
            this.view = view;
            view.Surface = this;
            Dock = DockStyle.Fill;

            logBox = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
            dialogs = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true, FlowDirection = FlowDirection.TopDown, WrapContents = false };
            progress = new Label { Dock = DockStyle.Bottom, AutoSize = false, Height = 22, Visible = false, BackColor = Color.LightYellow };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };

            var prefix = view.GetType().Name + "_";
            foreach (var method in view.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance).Where(m => m.Name.StartsWith(prefix)))
            {
                var button = new PageButton { Text = method.Name.Substring(prefix.Length), AutoSize = true };
                button.Click += (s, e) => Invoke(method);
                buttons.Controls.Add(button);
            }

            Controls.Add(logBox);
            Controls.Add(progress);
            Controls.Add(dialogs);
            Controls.Add(buttons);
            Sync();
        }

        /// <summary>
        /// An argument that does not convert is reported in the log; what the method throws goes on
        /// to the program's own handlers, as from any event of the window.
        /// </summary>
        private void Invoke(MethodInfo method)
        {
            object[] arguments;
            try
            {
                arguments = ArgumentPrompt.Ask(FindForm(), method);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                logBox.AppendText("Not a valid argument: " + e.Message + Environment.NewLine);
                return;
            }

            try
            {
                if (arguments != null)
                {
                    method.Invoke(view, arguments);
                }
            }
            catch (TargetInvocationException e)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
            }
        }

        /// <summary>
        /// Shows the log entries that arrived since the last call.
        /// </summary>
        public void Sync()
        {
            var log = view.Log;
            for (; renderedCount < log.Count; renderedCount++)
            {
                var entry = log[renderedCount];
                logBox.AppendText(entry + Environment.NewLine + Environment.NewLine);
                if (entry.Name == "ShowProgressDialog")
                {
                    progress.Text = Convert.ToString(entry["text"]);
                    progress.Visible = true;
                }
                else if (entry.Name == "HideProgressDialog")
                {
                    progress.Visible = false;
                }
                else if (entry.Buttons != null)
                {
                    AddDialog(entry);
                }
            }
        }

        private void AddDialog(DSLogEntry entry)
        {
            var dialog = new FlowLayoutPanel { AutoSize = true, BorderStyle = BorderStyle.FixedSingle };
            dialog.Controls.Add(new Label { Text = entry["title"] + ": " + entry["text"], AutoSize = true, MaximumSize = new Size(Math.Max(300, Width - 40), 0) });
            var agree = entry.AgreeButtonIndex >= 0 ? new CheckBox { Text = Convert.ToString(entry["agreeText"]), AutoSize = true } : null;
            if (agree != null)
            {
                dialog.Controls.Add(agree);
            }
            for (var i = 0; i < entry.Buttons.Length; i++)
            {
                var index = i;
                var button = new PageButton { Text = entry.Buttons[i], AutoSize = true, Enabled = agree == null || i != entry.AgreeButtonIndex };
                if (!button.Enabled)
                {
                    agree.CheckedChanged += (s, e) => button.Enabled = agree.Checked;
                }
                button.Click += (s, e) =>
                {
                    dialogs.Controls.Remove(dialog);
                    entry.Answer(index);
                };
                dialog.Controls.Add(button);
            }
            dialogs.Controls.Add(dialog);
        }

        /// <summary>
        /// Hands a key press to the view with its browser key code; Tab and keys with modifiers stay
        /// with the window.
        /// </summary>
        public static bool ForwardKey(DSView view, Keys keyData)
        {
            if (view == null || keyData == Keys.Tab || (keyData & Keys.Modifiers) != 0)
            {
                return false;
            }
            view.KeyDown((int)(keyData & Keys.KeyCode));
            return true;
        }
    }

    /// <summary>
    /// A button that never takes the focus, so Enter and Space always reach the view's KeyDown.
    /// </summary>
    internal class PageButton : Button
    {
        public PageButton()
        {
            SetStyle(ControlStyles.Selectable, false);
        }
    }

    internal class DSModalForm : Form
    {
        private readonly DSView view;

        public DSModalForm(DSView view)
        {
            this.view = view;
            Controls.Add(new DSViewSurface(view));
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            return DSViewSurface.ForwardKey(view, keyData) || base.ProcessCmdKey(ref msg, keyData);
        }
    }

    /// <summary>
    /// Asks for a method's int, long, bool or string arguments; a params array takes a
    /// comma-separated list. Null when the person cancels.
    /// </summary>
    internal static class ArgumentPrompt
    {
        public static object[] Ask(IWin32Window owner, MethodInfo method)
        {
            var parameters = method.GetParameters();
            if (parameters.Length == 0)
            {
                return new object[0];
            }

            using (var form = new Form { Text = method.Name, Width = 520, AutoSize = true, FormBorderStyle = FormBorderStyle.FixedDialog })
            {
                var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoSize = true };
                var inputs = parameters.Select(p =>
                {
                    Control input = p.ParameterType == typeof(bool) ? (Control)new CheckBox() : new TextBox { Width = 360 };
                    table.Controls.Add(new Label { Text = p.Name + " (" + p.ParameterType.Name + ")", AutoSize = true });
                    table.Controls.Add(input);
                    return input;
                }).ToArray();
                var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
                table.Controls.Add(ok);
                form.AcceptButton = ok;
                form.Controls.Add(table);

                if (form.ShowDialog(owner) != DialogResult.OK)
                {
                    return null;
                }
                return parameters.Select((p, i) => Convert(p, inputs[i])).ToArray();
            }
        }

        private static object Convert(ParameterInfo parameter, Control input)
        {
            if (input is CheckBox checkBox)
            {
                return checkBox.Checked;
            }
            if (parameter.ParameterType == typeof(object[]))
            {
                return input.Text.Split(',').Select(s => (object)s.Trim()).ToArray();
            }
            return System.Convert.ChangeType(input.Text, parameter.ParameterType);
        }
    }
}
