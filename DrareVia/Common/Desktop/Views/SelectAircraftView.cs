/*
 * Lets the user pick the session's aircraft from the current group's list, showing a picture of
 * whichever one is highlighted. Picking an existing aircraft assigns it to the current session,
 * runs ViewUpdater and closes the view. Picking a new custom aircraft first asks for confirmation,
 * then opens CustomizeAircraftView. That view's callback sends the list back to the page with the
 * custom aircraft selected. customAircraftId carries the pending id from the selection to the
 * confirmation callback.
 */
using DSWebAppFramework.Common;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Contracts.Services;
using DrareVia.Core.Ralrevia;
using CommonLibrary.Extensions;

using System;

namespace DrareVia.Common.Desktop.Views
{
    public class SelectAircraftView : DSView
    {
        /// <summary>
        /// Optional; it runs after an aircraft is assigned. MenuView passes its refresh method
        /// here.
        /// </summary>
        public Action ViewUpdater { get; set; }
        private IAircraftRepository aircraftRepository;
        private ISettingsRepository settingsRepository;
        private IAircraftConfigurationRepository aircraftConfigurationRepository;
        private IAircraftImageResolver aircraftImageResolver;
        private ISessionService sessionService;
        /// <summary>
        /// Set only when a new custom aircraft is picked; read by the confirmation callback.
        /// </summary>
        private int customAircraftId;

        public SelectAircraftView(IDSWindowController wc)
            : base(wc)
        {
            aircraftRepository = TinyIoC.TinyIoCContainer.Current.Resolve<IAircraftRepository>();
            settingsRepository = TinyIoC.TinyIoCContainer.Current.Resolve<ISettingsRepository>();
            aircraftConfigurationRepository = TinyIoC.TinyIoCContainer.Current.Resolve<IAircraftConfigurationRepository>();
            aircraftImageResolver = TinyIoC.TinyIoCContainer.Current.Resolve<IAircraftImageResolver>();
            sessionService = TinyIoC.TinyIoCContainer.Current.Resolve<ISessionService>();
        }

        public void SelectAircraftView_Loaded()
        {
            // The page starts with the current session's aircraft highlighted.
            int selectedAircraftId = sessionService.Current.Aircraft.Id;

            // The image depends on the aircraft id, the current session's group id and whether the
            // configuration repository marks the aircraft as multi-engine.
            DSCallConfig.SetMethod("selectAircraftView_Initialize")
                .AddParam("aircraft", aircraftRepository.GetAircraftByGroupId(settingsRepository.GroupId, true).ToJson())
                .AddParam("selectedAircraftId", selectedAircraftId)
                .AddParam("aircraftImage", aircraftImageResolver.GetImageForAircraftId(selectedAircraftId, sessionService.Current.Group.Id, aircraftConfigurationRepository.IsAircraftMultiEngine(selectedAircraftId)))
                .Run(this);
        }

        /// <summary>
        /// Only the image changes when the highlight moves; the session is not touched until an
        /// aircraft is selected.
        /// </summary>
        public void SelectAircraftView_AircraftChanged(int aircraftId)
        {
            DSCallConfig.SetMethod("selectAircraftView_AircraftChanged")
                .AddParam("aircraftImage", aircraftImageResolver.GetImageForAircraftId(aircraftId, sessionService.Current.Group.Id, aircraftConfigurationRepository.IsAircraftMultiEngine(aircraftId)))
                .Run(this);
        }

        public void SelectAircraftView_AircraftSelected(int aircraftId)
        {
            if (aircraftRepository.IsNewCustomAircraft(aircraftId))
            {
                // Stored because the confirmation callback receives only the button index, not the
                // aircraft id.
                customAircraftId = aircraftId;
                ShowConfirmationDialog("DrareVia", RalreviaHelper.TextConstants.CUSTOM_AIRCRAFT_FILL, SelectAircraftView_CustomAircraftCallback, new string[] { "OK", "Cancel" });
            }
            else
            {
                // Assigned straight onto the current session; then the caller is notified and the
                // view closes.
                sessionService.Current.Aircraft = aircraftRepository.GetAircraftById(aircraftId);
                ViewUpdater?.Invoke();
                Close();
            }
        }

        public void SelectAircraftView_CustomAircraftCallback(int variant)
        {
            // Index 0 is "OK"; Cancel leaves the selection unchanged.
            if (variant == 0)
            {
                SelectAircraftView_CustomizeAircraft(customAircraftId);
            }
        }

        public void SelectAircraftView_CustomizeAircraft(int aircraftId)
        {
            // CustomizeAircraftView's ViewUpdater takes an aircraft id, which is passed on to
            // SelectCustomAircraft.
            new CustomizeAircraftView(RRWindow.ViewManager) { AircraftId = aircraftId, ViewUpdater = SelectCustomAircraft }.ShowModal(1024, 768);
        }

        /// <summary>
        /// Reads the group's aircraft list again so the page shows the customized aircraft as
        /// selected. It does not assign the aircraft to the session.
        /// </summary>
        private void SelectCustomAircraft(int aircraftId)
        {
            DSCallConfig.SetMethod("selectAircraftView_SelectCustomAircraft")
                .AddParam("aircraft", aircraftRepository.GetAircraftByGroupId(settingsRepository.GroupId, true).ToJson())
                .AddParam("selectedAircraftId", aircraftId)
                .AddParam("aircraftImage", aircraftImageResolver.GetImageForAircraftId(aircraftId, sessionService.Current.Group.Id, aircraftConfigurationRepository.IsAircraftMultiEngine(aircraftId)))
                .Run(this);
        }

        public void SelectAircraftView_Close()
        {
            Close();
        }
    }
}
