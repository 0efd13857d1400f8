// Stand-in for the maker's DSWebAppFramework, an HTML view host (a renderer, not rebuilt): each view is
// shown as a plain Windows Forms surface with a button per page method, the log of what the view
// sent to its page, its dialogs and its progress text.
using System;
using System.Collections.Generic;
using System.Linq;

namespace DSWebAppFramework.Common
{
    public enum SystemFeature
    {
        OpenDefaultBrowser,
        OpenUrl,
        OpenUrlInBrowser,
        WebPage,
        CalculatorView
    }

    public interface IDSWindowController
    {
        DSView CurrentView { get; }
    }

    public interface IDSFunctionalComponentCollection
    {
        void RegisterFunctionalComponent(DSFunctionalComponent component);
    }

    /// <summary>
    /// Its public methods are offered on the main window like a view's.
    /// </summary>
    public abstract class DSFunctionalComponent
    {
        protected IDSWindowController WindowController { get; }

        protected DSFunctionalComponent(IDSWindowController wc)
        {
            WindowController = wc;
        }
    }

    public static class DSResources
    {
        public static string BaseDataPath => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);

        public static string ResourcesPath => AppDomain.CurrentDomain.BaseDirectory;
    }

    /// <summary>
    /// One thing a view sent to its page: a page method with its parameters, or a message, dialog or
    /// progress text. A dialog's Answer calls its callback with the index of the chosen button.
    /// </summary>
    public class DSLogEntry
    {
        public string Name { get; }
        public List<KeyValuePair<string, object>> Parameters { get; } = new List<KeyValuePair<string, object>>();
        public string[] Buttons { get; internal set; }
        public int AgreeButtonIndex { get; internal set; } = -1;
        internal Action<int> Callback { get; set; }

        public DSLogEntry(string name)
        {
            Name = name;
        }

        public object this[string parameterName] => Parameters.FirstOrDefault(p => p.Key == parameterName).Value;

        public void Answer(int buttonIndex)
        {
            Callback?.Invoke(buttonIndex);
        }

        public override string ToString()
        {
            var text = Name + "(" + string.Join(", ", Parameters.Select(p => p.Key + ": " + p.Value)) + ")";
            return Buttons == null ? text : text + " [" + string.Join(" | ", Buttons) + "]";
        }
    }

    public class DSCallConfig
    {
        private readonly DSLogEntry entry;

        private DSCallConfig(string method)
        {
            entry = new DSLogEntry(method);
        }

        public static DSCallConfig SetMethod(string method) => new DSCallConfig(method);

        public DSCallConfig AddParam(string name, object value)
        {
            entry.Parameters.Add(new KeyValuePair<string, object>(name, value));
            return this;
        }

        public void Run(DSView view) => view.Send(entry);
    }

    public abstract class DSView
    {
        private readonly List<DSLogEntry> log = new List<DSLogEntry>();
        internal IDSWindowHost Host { get; }
        internal DSViewSurface Surface { get; set; }
        public bool IsClosed { get; private set; }

        protected DSView(IDSWindowController wc)
        {
            Host = (IDSWindowHost)wc;
        }

        /// <summary>
        /// Everything the view sent to its page so far, oldest first.
        /// </summary>
        public IList<DSLogEntry> Log
        {
            get { lock (log) { return log.ToList(); } }
        }

        internal void Send(DSLogEntry entry)
        {
            lock (log)
            {
                log.Add(entry);
            }
            Host.OnMainThread(() => Surface?.Sync());
        }

        private void Send(string name, params object[] nameValuePairs)
        {
            var call = DSCallConfig.SetMethod(name);
            for (var i = 0; i < nameValuePairs.Length; i += 2)
            {
                call.AddParam((string)nameValuePairs[i], nameValuePairs[i + 1]);
            }
            call.Run(this);
        }

        public void ShowFullscreen()
        {
            IsClosed = false;
            Host.ShowFullscreen(this);
            CallLoaded();
        }

        /// <summary>
        /// Opens the view in a window of its own of the given size; the caller goes on at once.
        /// </summary>
        public void ShowModal(int width, int height)
        {
            IsClosed = false;
            Host.ShowModal(this, width, height);
            CallLoaded();
        }

        private void CallLoaded()
        {
            GetType().GetMethod(GetType().Name + "_Loaded", Type.EmptyTypes)?.Invoke(this, null);
        }

        public void Close()
        {
            IsClosed = true;
            Send("Close");
            Host.CloseView(this);
        }

        public void ShowMessage(string title, string text, string button)
        {
            ShowDialog(new DSLogEntry("ShowMessage"), title, text, null, new[] { button });
        }

        public void ShowConfirmationDialog(string title, string text, Action<int> callback, params string[] buttons)
        {
            ShowDialog(new DSLogEntry("ShowConfirmationDialog"), title, text, callback, buttons);
        }

        /// <summary>
        /// The button at agreeButtonIndex stays disabled until the agree box is ticked.
        /// </summary>
        public void ShowConfirmationDialogWithAgreeCheckbox(string title, string text, string agreeText, Action<int> callback, int agreeButtonIndex, params string[] buttons)
        {
            var entry = new DSLogEntry("ShowConfirmationDialogWithAgreeCheckbox") { AgreeButtonIndex = agreeButtonIndex };
            entry.Parameters.Add(new KeyValuePair<string, object>("agreeText", agreeText));
            ShowDialog(entry, title, text, callback, buttons);
        }

        private void ShowDialog(DSLogEntry entry, string title, string text, Action<int> callback, string[] buttons)
        {
            entry.Parameters.Insert(0, new KeyValuePair<string, object>("title", title));
            entry.Parameters.Insert(1, new KeyValuePair<string, object>("text", text));
            entry.Buttons = buttons;
            entry.Callback = callback;
            Send(entry);
        }

        public void ShowProgressDialog(string text) => Send("ShowProgressDialog", "text", text);

        public void HideProgressDialog() => Send("HideProgressDialog");

        /// <summary>
        /// Browser key codes: Enter 13, Space 32, Backspace 8, Left 37, Right 39.
        /// </summary>
        public virtual void KeyDown(int keyCode)
        {
        }
    }
}
