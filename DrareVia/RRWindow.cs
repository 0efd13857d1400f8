/*
 * Provides the application's main desktop window. The constructor sets up the HTML content holder,
 * runs startup and stores the window as the static instance, which ViewManager,
 * FunctionalComponents and Instance read. It then registers the component, sends unhandled
 * exceptions from three sources to telemetry, sets the title and checks for updates. Loading shows
 * the menu full screen. Closing either passes the exit to an open study question view or asks for
 * confirmation, uploads the settings and closes. The update check runs an updater executable from
 * the program folder; if the user accepts, the updater starts and this process is killed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

using TinyIoC;
using DSWebAppFramework;
using DSWebAppFramework.Common;
using DrareVia.Common.Desktop.Components;
using DrareVia.Common.Desktop.Helpers;
using DrareVia.Common.Desktop.Views;
using DrareVia.Win.Properties;
using DrareVia.Core;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Contracts.Services;
using DrareVia.Core.Ralrevia;
using CommonLibrary.Network;

namespace DrareVia
{
	public class RRWindow : DSWindow
	{
		private static RRWindow instance;

		ISettingCloudService settingCloudService;
		IUserSettingsRepository userSettingsRepository;

		/// <summary>
		/// Throws if read before the constructor has assigned instance.
		/// </summary>
		static public IDSWindowController ViewManager
		{
			get { return instance.BaseWindow; }
		}

		static public IDSFunctionalComponentCollection FunctionalComponents
		{
			get { return instance.BaseWindow; }
		}

		static public RRWindow Instance
		{
			get { return instance; }
		}

		public RRWindow()
		{
			SetupConfiguration(new DSAppConfiguration()
			{
				ContentHolderViewPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Assets", "raldavia", "ContentHolder.html")
			});
			new ApplicationHelper().StartUp();
			
			// This is set before ViewManager and FunctionalComponents are read below, since both
			// read instance.
			instance = this;

			Width = 1280;
			Height = 900;

			((IDSWindow)this).Loading += AppWindow_Loading;
			((IDSWindow)this).Closing += AppWindow_Closing;

			RalreviaComponent ralreviaComponent = new RalreviaComponent(ViewManager);
			FunctionalComponents.RegisterFunctionalComponent(ralreviaComponent);
					
			var telemetryService = TinyIoCContainer.Current.Resolve<ITelemetryService>();
			
			settingCloudService = TinyIoCContainer.Current.Resolve<ISettingCloudService>();
			userSettingsRepository = TinyIoCContainer.Current.Resolve<IUserSettingsRepository>();

			AppDomain.CurrentDomain.UnhandledException += (sender, args) =>
				{
					// The handlers guard with ?. in case the telemetry service or the event data
					// is null.
					telemetryService?.Track(args?.ExceptionObject as Exception);
				};

			TaskScheduler.UnobservedTaskException += (sender, args) =>
				{
					telemetryService?.Track(args?.Exception);
				};

			var appData = TinyIoCContainer.Current.Resolve<ApplicationData>();
			Title = $"{appData.ApplicationName} {appData.ApplicationVersion}";

			Application.ThreadException += (sender, args) =>
				{
					telemetryService?.Track(args?.Exception);
				};

			Icon = Resources.Icon;
			CheckForUpdates();
		}

		private void AppWindow_Loading(object sender, EventArgs e)
		{
			// Both flags are set to true on every load.
			userSettingsRepository.SyncOnStartup = true;
			userSettingsRepository.ShowDemoView = true;

			new MenuView(ViewManager).ShowFullscreen();
		}

		private async void AppWindow_Closing(object sender, EventArgs e)
		{
			// A study question view shows its own exit dialog, and nothing else happens here.
			if(ViewManager.CurrentView is StudyQuestionView studyQuestionView)
			{
				studyQuestionView.ShowExitDialog();
			}
			else
			{
				if(MessageBox.Show("Are you sure you want to exit this app?", "DrareVia", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
				{
					// The settings upload is awaited before Close runs.
					await SendUserSettingsAsync();
					
					Close();
				}
			}
		}

		public void TerminateApplication()
		{
			Process.GetCurrentProcess().Kill();
		}

		private async Task SendUserSettingsAsync()
		{
			// When there is no current view, the settings are not sent at all.
			if(ViewManager.CurrentView == null)
			{
				return;
			}

			ViewManager.CurrentView.ShowProgressDialog("Please wait...");
			await settingCloudService.SendSettingsAsync();
			ViewManager.CurrentView.HideProgressDialog();
		}
		
		private string WyUpdatePath
		{
			// The updater is expected to be in the same folder as the executable.
			get { return Path.Combine(new FileInfo(Application.ExecutablePath).DirectoryName, "wyUpdate.exe"); }
		}
		
		private void CheckForUpdates()
		{
			try
			{
				// If the check or the launch throws, the app keeps running without updating.
				if (IsUpdateAvailable())
				{
					if (MessageBox.Show("A new version of DrareVia is available. Would you like to download it now?", "Software update", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
						StartUpdate();
				}
			}
			catch (Exception) { }
		}

		/// <summary>
		/// Calls external application and checks if new version of the application is available.
		/// Exit code 2 - update(s) available
		/// </summary>
		public bool IsUpdateAvailable()
		{
			try
			{
				var process = new Process()
				{
					StartInfo = new ProcessStartInfo(WyUpdatePath, "-quickcheck -justcheck -noerr")
				};

				process.Start();
				// A check still running after ten seconds is stopped and reports no update.
				if (!process.WaitForExit(10000))
				{
					process.Kill();
					process.Close();
					return false;
				}
				var exitCode = process.ExitCode;
				process.Close();

				return exitCode == 2;
			}
			catch
			{
				// Any exception here returns false, for example when the updater executable is
				// missing.
				return false;
			}
		}

		public void StartUpdate()
		{
			// The process is killed right after the updater starts, so the Closing handler and the
			// settings upload do not run.
			Process.Start(WyUpdatePath);

			TerminateApplication();
		}
	}
}
