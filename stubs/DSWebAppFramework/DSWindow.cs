// Stand-in for the maker's DSWebAppFramework, an HTML view host (a renderer, not rebuilt): the main
// window, which holds the full-screen view, the functional components' buttons and its own log of
// what it would open through the system.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using DSWebAppFramework.Common;

namespace DSWebAppFramework
{
    public interface IDSWindow
    {
        /// <summary>
        /// Raised when the window is shown.
        /// </summary>
        event EventHandler Loading;

        /// <summary>
        /// Raised when a close is asked; the window closes only when Close() is then called.
        /// </summary>
        event EventHandler Closing;
    }

    public class DSAppConfiguration
    {
        public string ContentHolderViewPath { get; set; }
    }

    public class DSWindow : Form, IDSWindow
    {
        private readonly List<string> log = new List<string>();
        private readonly TextBox logBox;
        private readonly FlowLayoutPanel componentButtons;
        private bool isCloseAllowed;

        internal Panel Content { get; }
        public DSBaseWindow BaseWindow { get; }
        public DSAppConfiguration Configuration { get; private set; }

        public event EventHandler Loading;
        public event EventHandler Closing;

        public DSWindow()
        {
            BaseWindow = new DSBaseWindow(this);
            Content = new Panel { Dock = DockStyle.Fill };
            logBox = new TextBox { Dock = DockStyle.Top, Height = 60, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
            componentButtons = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            Controls.Add(Content);
            Controls.Add(logBox);
            Controls.Add(componentButtons);
        }

        public string Title
        {
            get => Text;
            set => Text = value;
        }

        /// <summary>
        /// What the window was asked to open through the system, oldest first.
        /// </summary>
        public IList<string> Log
        {
            get { lock (log) { return log.ToList(); } }
        }

        public void SetupConfiguration(DSAppConfiguration configuration)
        {
            Configuration = configuration;
        }

        /// <summary>
        /// The system browser and calculator are programs of the host, which this stand-in does not
        /// start: the request is written into the window's log.
        /// </summary>
        public void OpenSystemFeature(SystemFeature feature, string url = null)
        {
            WriteLog(url == null ? feature.ToString() : feature + " " + url);
        }

        internal void WriteLog(string line)
        {
            lock (log)
            {
                log.Add(line);
            }
            Ui(() => logBox.AppendText(line + Environment.NewLine));
        }

        /// <summary>
        /// Runs the action on the window's thread; before the window has a handle it runs at once.
        /// </summary>
        public void InvokeOnMainThread(Action action)
        {
            if (IsHandleCreated && InvokeRequired)
            {
                BeginInvoke(action);
            }
            else
            {
                action();
            }
        }

        /// <summary>
        /// Screen work only: a window that was never shown keeps its views' logs and nothing else.
        /// </summary>
        internal void Ui(Action action)
        {
            if (IsHandleCreated && !IsDisposed)
            {
                InvokeOnMainThread(action);
            }
        }

        /// <summary>
        /// Called on the window's thread, as components are registered while the window is built.
        /// </summary>
        internal void AddComponentButtons(DSFunctionalComponent component)
        {
            foreach (var method in component.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                var button = new PageButton { Text = method.Name, AutoSize = true };
                button.Click += (s, e) =>
                {
                    var arguments = ArgumentPrompt.Ask(this, method);
                    if (arguments != null)
                    {
                        WriteLog(method.Name + " = " + method.Invoke(component, arguments));
                    }
                };
                componentButtons.Controls.Add(button);
            }
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            Loading?.Invoke(this, e);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            if (!isCloseAllowed && e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                InvokeOnMainThread(() => Closing?.Invoke(this, EventArgs.Empty));
            }
            base.OnFormClosing(e);
        }

        public new void Close()
        {
            isCloseAllowed = true;
            Ui(() => base.Close());
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            return DSViewSurface.ForwardKey(BaseWindow.CurrentView, keyData) || base.ProcessCmdKey(ref msg, keyData);
        }
    }
}

namespace DSWebAppFramework.Common
{
    internal interface IDSWindowHost
    {
        void ShowFullscreen(DSView view);
        void ShowModal(DSView view, int width, int height);
        void CloseView(DSView view);
        void OnMainThread(Action action);
    }

    /// <summary>
    /// The window controller and the component collection of a DSWindow.
    /// </summary>
    public class DSBaseWindow : IDSWindowController, IDSFunctionalComponentCollection, IDSWindowHost
    {
        private readonly DSWindow window;
        private readonly List<DSFunctionalComponent> components = new List<DSFunctionalComponent>();
        private readonly List<DSView> views = new List<DSView>();

        internal DSBaseWindow(DSWindow window)
        {
            this.window = window;
        }

        public DSView CurrentView { get; private set; }

        public IList<DSFunctionalComponent> Components => components.ToList();

        /// <summary>
        /// The views on screen, in the order they were shown.
        /// </summary>
        public IList<DSView> Views
        {
            get { lock (views) { return views.ToList(); } }
        }

        private void SetShown(DSView view, bool isShown)
        {
            lock (views)
            {
                views.Remove(view);
                if (isShown)
                {
                    views.Add(view);
                }
            }
        }

        public void RegisterFunctionalComponent(DSFunctionalComponent component)
        {
            components.Add(component);
            window.AddComponentButtons(component);
        }

        void IDSWindowHost.OnMainThread(Action action) => window.Ui(action);

        void IDSWindowHost.ShowFullscreen(DSView view)
        {
            if (CurrentView != null)
            {
                SetShown(CurrentView, false);
            }
            SetShown(view, true);
            CurrentView = view;
            window.Ui(() =>
            {
                window.Content.Controls.Clear();
                window.Content.Controls.Add(new DSViewSurface(view));
            });
        }

        void IDSWindowHost.ShowModal(DSView view, int width, int height)
        {
            SetShown(view, true);
            window.Ui(() =>
            {
                var form = new DSModalForm(view) { ClientSize = new Size(width, height), Text = view.GetType().Name, StartPosition = FormStartPosition.Manual };
                form.Location = new Point(window.Left + Math.Max(0, (window.Width - form.Width) / 2), window.Top + Math.Max(0, (window.Height - form.Height) / 2));
                form.Show(window);
            });
        }

        void IDSWindowHost.CloseView(DSView view)
        {
            SetShown(view, false);
            window.Ui(() =>
            {
                if (view.Surface?.FindForm() is DSModalForm form)
                {
                    form.Close();
                }
                else if (view.Surface != null)
                {
                    window.Content.Controls.Remove(view.Surface);
                }
            });
        }
    }
}
