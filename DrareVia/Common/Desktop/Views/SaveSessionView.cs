/*
 * Saves the current session under a name the user types, locally or in the cloud, as chosen on the
 * page. The page reports the choice through SaveSessionView_SaveLocationChanged, which sets
 * saveLocation before SaveSessionView_Save reads it. If no choice is reported, the field keeps the
 * enum's zero value.
 */
using CommonLibrary.Exceptions;
using DSWebAppFramework.Common;
using DrareVia.Core.Contracts.Services;
using DrareVia.Core.Models;
using DrareVia.Core.Ralrevia;
using DrareVia.Core.Utils;

using System;
using System.Threading.Tasks;

namespace DrareVia.Common.Desktop.Views
{
    class SaveSessionView : DSView
    {
        private ISessionService sessionService;
        private SessionSaveLocation saveLocation;

        public SaveSessionView(IDSWindowController wc) : base(wc)
        {
            sessionService = TinyIoC.TinyIoCContainer.Current.Resolve<ISessionService>();
        }

        public void SaveSessionView_Loaded()
        {
            // A default session suggests its test's name; otherwise the session's own name is
            // offered.
            string sessionName = sessionService.Current.IsDefault ? sessionService.Current.Test.Name : sessionService.Current.Name;
            DSCallConfig.SetMethod("saveSessionView_Initialize")
                .AddParam("sessionName", sessionName)
                .AddParam("SYNC_SESSIONS_HELP_TEXT", RalreviaHelper.TextConstants.SYNC_SESSIONS_HELP_TEXT)
                .Run(this);
        }
        
        public async void SaveSessionView_Save(string name)
        {
            // A null or empty name does nothing, and the view stays open.
            if (!string.IsNullOrEmpty(name))
            {
                // Built from the current session, then given the new name, the current time and an
                // unsynchronized flag before saving.
                Session session = new Session(sessionService.Current);
                session.Name = name;
                session.Timestamp = DateTime.Now;
                session.Synchronized = false;

                ShowProgressDialog("Please wait...");

                long id = await sessionService.SaveAsync(session);

                // A cloud save is always saved locally first, and that local id is copied to the
                // cloud. On success, the local copy is deleted on a background task that is not
                // awaited, so the success message shows without waiting. On failure, the local
                // save stays and the message says so.
                if (saveLocation == SessionSaveLocation.Cloud)
                {
                    (await sessionService.CopyToCloudAsync(id))
                          .OnSuccess(sessionId =>
                          {
                              Task.Run(async () =>
                              {
                                  return await sessionService.DeleteAsync(id);
                              });

                              ShowMessage("DrareVia", RalreviaHelper.TextConstants.SESSION_SUCCESSFULLY_SAVED, "Close");
                          })
                          .OnFailure(message =>
                          {
                              message += "<br/><br/>Therefore, I have instead saved this session to this local device only.  Your session has been saved, but to this device only.";
                              ShowMessage("DrareVia", message, "Close");
                          });
                }
                else
                {
                    ShowMessage("DrareVia", RalreviaHelper.TextConstants.SESSION_SUCCESSFULLY_SAVED, "Close");
                }

                // Runs whether or not the cloud copy succeeded, so the view always closes after a
                // save attempt.
                HideProgressDialog();
                Close();
            }
        }

        public void SaveSessionView_SaveLocationChanged(int variant)
        {
            // The int from the page is cast straight to the enum, so its values must match the
            // enum's order.
            saveLocation = (SessionSaveLocation)variant;
        }

        public void SaveSessionView_Close()
        {
            Close();
        }
    }
}
