/*
 * Handles the actions of the cloud-account page. Results go back to the page through DSCallConfig
 * calls, which name a page function, or through dialogs. The email, password and the login and
 * auto-sync flags are kept in the user settings repository, and Save, LogOut and account deletion
 * all change them there. Saving checks the credentials locally, stores them, and confirms the
 * account with the remote service. It then syncs the user data and marks the user as logged in.
 * Deleting the account takes two confirmations, the second with an agree checkbox. ViewUpdater
 * lets the code that opened this view refresh itself after a login, logout or deletion.
 */
using System;
using TinyIoC;
using DSWebAppFramework.Common;
using DrareVia.Core;
using DrareVia.Core.Contracts.Services;
using DrareVia.Core.Ralrevia;
using DrareVia.Core.Contracts.Repositories;
using CommonLibrary.Network;
using CommonLibrary.Extensions;
using DrareVia.Core.Models;
using TextConstants = DrareVia.Core.Ralrevia.RalreviaHelper.TextConstants;

namespace DrareVia.Common.Desktop.Views
{
	public class CloudAccountView : DSView
	{	
		IAccountService accountService;
		IUserSettingsRepository userSettingsRepository;
		ISyncCloudService syncCloudService;
		Reachability reachability;

		/// <summary>
		/// May be null. Each call site uses ?.Invoke, so a missing callback is skipped.
		/// </summary>
		public Action ViewUpdater { get; set; }

		string gatewayUrl = "http://www.vendor-cloud.example/script/cloudsync/accountgateway.aspx?action=getuserinfo";

		/// <summary>
		/// All four dependencies come from the global TinyIoC container, so they must be registered
		/// before this view is constructed.
		/// </summary>
		public CloudAccountView(IDSWindowController wc) : base(wc)
		{
			userSettingsRepository = TinyIoCContainer.Current.Resolve<IUserSettingsRepository>();
			accountService = TinyIoCContainer.Current.Resolve<IAccountService>();
			syncCloudService = TinyIoCContainer.Current.Resolve<ISyncCloudService>();
			reachability = TinyIoCContainer.Current.Resolve<Reachability>();
		}

		public void CloudAccountView_Loaded()
		{
			// Sends the stored credentials and both flags to the page. This method runs again
			// after an account is deleted, so the page then shows the cleared fields.
			DSCallConfig.SetMethod("cloudAccountView_Initialize")
				.AddParam("email", userSettingsRepository.Email)
				.AddParam("password", userSettingsRepository.Password)
				.AddParam("isLoggedIn", userSettingsRepository.IsLoggedIn)
				.AddParam("isAutoSync", userSettingsRepository.IsAutoSync)
				.Run(this);
		}

		public async void CloudAccountView_Save(string email, string password)
		{
			// If local validation fails, nothing is stored and only the error text is shown.
			var credentialsValidationResult = accountService.IsValidCredentials(email, password);

			if(credentialsValidationResult.IsSuccess)
			{
				// The credentials are stored before the remote check and stay stored if it fails.
				// Only IsLoggedIn is reset in that case.
				userSettingsRepository.Email = email;
				userSettingsRepository.Password = password;

				ShowProgressDialog("Please wait...");

				(await accountService.IsAccountValidAsync())
					.OnSuccess(async user =>
					{
						// The progress dialog is hidden, the flag is set and the view closes only
						// after the sync has finished.
						await syncCloudService.SyncUserDataAsync();

						HideProgressDialog();
						userSettingsRepository.IsLoggedIn = true;
						ViewUpdater?.Invoke();
						Close();
					})
					.OnFailure(message =>
					{
						// On failure the view stays open, so the user can correct the credentials.
						userSettingsRepository.IsLoggedIn = false;
						HideProgressDialog();

						ShowMessage("DrareVia", message, "Close");
					});
			}
			else
			{
				ShowMessage("DrareVia", credentialsValidationResult.Error.ToHtmlNewLine(), "Close");
			}
		}

		public void CloudAccountView_DontKnowCredentials()
		{
			// The host is checked first. If it is reachable, the page opens in an 800 by 540 modal
			// web view.
			if(!reachability.IsHostReachable("http://www.exam-prep.example/"))
			{
				ShowMessage("DrareVia", "Remote server is unreachable. Please check your network connection.", "Close");
			}
			else
			{
				var accountRecoveryUrl = "https://www.vendor-cloud.example/script/cloudsync/default.aspx?action=getuserinfo";
				new InnerWebView(RRWindow.ViewManager, accountRecoveryUrl).ShowModal(800, 540);
			}
		}

		public void CloudAccountView_LostPassword()
		{
			if(!reachability.IsHostReachable("http://www.exam-prep.example/"))
			{
				ShowMessage("DrareVia", "Remote server is unreachable. Please check your network connection.", "Close");
			}
			else
			{
				var accountRecoveryUrl = "https://www.vendor-cloud.example/script/cloudsync/default.aspx?action=getuserinfo";
				new InnerWebView(RRWindow.ViewManager, accountRecoveryUrl).ShowModal(800, 540);
			}
		}

		public void CloudAccountView_PrivacyPolicy()
		{
			RRWindow.Instance.OpenSystemFeature(DSWebAppFramework.Common.SystemFeature.WebPage, "http://www.vendor-cloud.example/privacypolicy");
		}

		public async void CloudAccountView_Sync()
		{
			ShowProgressDialog("Please wait...");

			await syncCloudService.SyncUserDataAsync();
			
			HideProgressDialog();
		}

		public void CloudAccountView_LogOut()
		{
			// Logging out clears the login flag and the credentials but leaves IsAutoSync
			// unchanged.
			userSettingsRepository.IsLoggedIn = false;
			userSettingsRepository.Email = String.Empty;
			userSettingsRepository.Password = String.Empty;
			
			ShowMessage("DrareVia", TextConstants.LOGOUT_SUCCESSFULL, "Close");
			
			ViewUpdater?.Invoke();
		}

		public void CloudAccountView_AutoSyncChanged()
		{
			// The flag is toggled rather than set, so the stored value and the page checkbox must
			// start out matching. Loaded sets up the page from the repository to make sure of
			// this.
			userSettingsRepository.IsAutoSync = !userSettingsRepository.IsAutoSync;
		}

		public void CloudAccountView_Close()
		{
			Close();
		}

		public void CloudAccountView_DeleteAccount()
		{
			ShowConfirmationDialog("DrareVia",
				 TextConstants.DELETE_ACCOUNT_CONFIRMATION,
				 CloudAccountView_DeleteAccountConfirmation,
				 new string[] { "Cancel", "Delete Account" });
		}

		public void CloudAccountView_DeleteAccountConfirmation(int variant)
		{
			// Only a variant of 1 leads to the second confirmation. Any other value ends the flow
			// without doing anything.
			if(variant == 1)
			{
				// The [%email%] placeholder is replaced with the stored email, so the dialog names
				// the account that will be deleted.
				string question2ndString = TextConstants.DELETE_ACCOUNT_CONFIRMATION2ND.Replace("[%email%]",
					userSettingsRepository.Email);

				ShowConfirmationDialogWithAgreeCheckbox("DrareVia",
					question2ndString,
					TextConstants.DELETE_ACCOUNT_CONFIRMATIONCHECKED,
					CloudAccountView_DeleteAccountConfirmation2nd,
					1,
					new string[] { "Do not delete account", "Yes, delete account now" });
			}
		}

		public async void CloudAccountView_DeleteAccountConfirmation2nd(int variant)
		{
			if(variant == 1)
			{
				ShowProgressDialog("Please wait...");

				(await accountService.DeleteAccountAsync())
					.OnSuccess(() =>
					{
						HideProgressDialog();
						
						userSettingsRepository.IsLoggedIn = false;
						userSettingsRepository.Email = String.Empty;
						userSettingsRepository.Password = String.Empty;

						// Loaded runs again after the fields are cleared, so the page drops the
						// old credentials before the success message appears.
						CloudAccountView_Loaded();

						ShowMessage("DrareVia", TextConstants.DELETE_ACCOUNT_SUCCESSFULL, "Close");
						ViewUpdater?.Invoke();
					})
					.OnFailure(message =>
					{
						HideProgressDialog();
						
						ShowMessage("DrareVia", message, "Close");
					});
			}
		}
	}
}
