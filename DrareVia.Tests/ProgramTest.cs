using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;
using DSWebAppFramework.Common;
using DrareVia.Common.Desktop.Views;
using DrareVia.Core.Contracts.Persistence;
using TinyIoC;

namespace DrareVia.Tests
{
    /// <summary>
    /// Each test starts the program afresh, as on a first start: the data folder is removed, the main
    /// window is built (ApplicationHelper.StartUp) and shown, which shows the main menu.
    /// </summary>
    public abstract class ProgramTest
    {
        protected RRWindow Window { get; private set; }
        protected MenuView Menu { get; private set; }

        [SetUp]
        public void StartProgram()
        {
            // The views' awaits then go on on the thread pool, as no message loop runs here.
            WindowsFormsSynchronizationContext.AutoInstall = false;
            var dataFolder = Path.Combine(DSResources.BaseDataPath, "Raldavia Software");
            if (Directory.Exists(dataFolder))
            {
                Directory.Delete(dataFolder, true);
            }
            var settings = (ApplicationSettingsBase)typeof(RRWindow).Assembly.GetType("DrareVia.Win.Properties.Settings").GetProperty("Default").GetValue(null);
            settings["GroupName"] = "OPR";
            Start();
        }

        /// <summary>
        /// Lets the views' background work (sync, error reports, updates) end before the next test
        /// removes the data folder.
        /// </summary>
        [TearDown]
        public void WaitForBackgroundWork()
        {
            WaitUntil(() => RRWindow.ViewManager.Views().All(v => v.Log.Count(e => e.Name == "ShowProgressDialog") <= v.Log.Count(e => e.Name == "HideProgressDialog")), 30);
        }

        /// <summary>
        /// Builds the main window and raises its Loading, as showing it does.
        /// </summary>
        protected void Start()
        {
            Window = new RRWindow();
            typeof(Form).GetMethod("OnShown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Window, new object[] { EventArgs.Empty });
            Menu = (MenuView)RRWindow.ViewManager.CurrentView;
        }

        protected static T Resolve<T>() where T : class
        {
            return TinyIoCContainer.Current.Resolve<T>();
        }

        /// <summary>
        /// Rows of the user database, or of the content database with context "_DEFAULT_".
        /// </summary>
        protected static SQLite.DSGenericRecordList Query(string sql, string context = "USER")
        {
            return Resolve<IDSPersistence>().Context[context].RunQuery(sql);
        }

        /// <summary>
        /// Opens exam options, takes questions in order by subject from every chapter of the test,
        /// lets the caller set more options, and presses Next; a study session already open is left
        /// for the main menu first.
        /// </summary>
        protected StudyQuestionView StartStudy(Action<ExamOptionsView> setOptions = null)
        {
            if (RRWindow.ViewManager.CurrentView is StudyQuestionView study)
            {
                study.StudyQuestionView_ExitDialogCallback(0);
                Menu = (MenuView)RRWindow.ViewManager.CurrentView;
            }
            Menu.MenuView_ExamOptions();
            var options = View<ExamOptionsView>();
            options.ExamOptionsView_QuestionOrderChanged(1);
            options.ExamOptionsView_SelectAll();
            setOptions?.Invoke(options);
            options.ExamOptionsView_Next();
            return (StudyQuestionView)RRWindow.ViewManager.CurrentView;
        }

        protected static string Html(DSView view)
        {
            return (string)Last(view, "studyQuestionView_RenderQuestion")["htmlText"];
        }

        /// <summary>
        /// The open view of the type, the one shown last.
        /// </summary>
        protected static T View<T>() where T : DSView
        {
            return RRWindow.ViewManager.Views().OfType<T>().Last();
        }

        /// <summary>
        /// The open view of that class name, for the views the program keeps internal.
        /// </summary>
        protected static DSView View(string className)
        {
            return RRWindow.ViewManager.Views().Last(v => v.GetType().Name == className);
        }

        /// <summary>
        /// Calls a view's method by name, as its page does.
        /// </summary>
        protected static void Call(DSView view, string method, params object[] arguments)
        {
            view.GetType().GetMethod(method).Invoke(view, arguments);
        }

        protected static DSLogEntry Last(DSView view, string name)
        {
            return view.Log.Last(e => e.Name == name);
        }

        /// <summary>
        /// Waits for the view to send its count-th entry of that name, as its async handlers go on
        /// in the background.
        /// </summary>
        protected static DSLogEntry WaitFor(DSView view, string name, int count = 1, int seconds = 60)
        {
            if (!WaitUntil(() => view.Log.Count(e => e.Name == name) >= count, seconds))
            {
                Assert.Fail($"{view.GetType().Name} sent no {name}; it sent:\n" + string.Join("\n", view.Log));
            }
            return view.Log.Where(e => e.Name == name).ElementAt(count - 1);
        }

        protected static bool WaitUntil(Func<bool> condition, int seconds = 60)
        {
            var deadline = DateTime.Now.AddSeconds(seconds);
            while (!condition() && DateTime.Now < deadline)
            {
                Thread.Sleep(50);
            }
            return condition();
        }
    }

    internal static class ViewManagerExtensions
    {
        public static System.Collections.Generic.IList<DSView> Views(this IDSWindowController viewManager)
        {
            return ((DSBaseWindow)viewManager).Views;
        }
    }
}
