/*
 * Edits the configuration of one aircraft for the view's page, and also the name when the aircraft
 * is a new custom one. AircraftId must be set and Loaded must run first. Loaded fills the aircraft
 * and configuration fields, which Save relies on, and sends them to the page as JSON together with
 * an image. Changes made on the page come back as configuration JSON. A speed-unit change
 * recalculates the speed properties and sends the result back, a multi-engine change only swaps
 * the image, and restoring defaults replaces the configuration. Save stores the data and passes
 * the aircraft id to ViewUpdater.
 */
using System;

using TinyIoC;
using DSWebAppFramework.Common;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Contracts.Services;
using DrareVia.Core.Models;
using DrareVia.Core.Ralrevia;
using TextConstants = DrareVia.Core.Ralrevia.RalreviaHelper.TextConstants;

namespace DrareVia.Common.Desktop.Views
{
	public class CustomizeAircraftView : DSView
	{
		IAircraftRepository aircraftRepository;
		IAircraftImageResolver aircraftImageResolver;
		IAircraftConfigurationRepository aircraftConfigurationRepository;
		ISessionService sessionService;

		/// <summary>
		/// Every handler reads this id, so it must be set before the view loads.
		/// </summary>
		public int AircraftId { get; set; }
		public Action<int> ViewUpdater { get; set; }

		Aircraft aircraft;
		AircraftConfiguration aircraftConfiguration;

		public CustomizeAircraftView(IDSWindowController wc) : base(wc)
		{
			aircraftRepository = TinyIoCContainer.Current.Resolve<IAircraftRepository>();
			aircraftImageResolver = TinyIoCContainer.Current.Resolve<IAircraftImageResolver>();
			aircraftConfigurationRepository = TinyIoCContainer.Current.Resolve<IAircraftConfigurationRepository>();
			sessionService = TinyIoCContainer.Current.Resolve<ISessionService>();
		}

		public void CustomizeAircraftView_Loaded()
		{
			aircraft = aircraftRepository.GetAircraftById(AircraftId);
            
            // An unknown id gets a placeholder aircraft with an empty name and a
            // default-constructed configuration instead of one from the repository.
            if(aircraft == null)
            {
                aircraft = new Aircraft()
                {
                    Id = AircraftId,
                    Name = String.Empty
                };

                aircraftConfiguration = new AircraftConfiguration();
            }
            else
            {
                aircraftConfiguration = aircraftConfigurationRepository.GetConfigurationForAircraftId(AircraftId);
            }

            DSCallConfig.SetMethod("customizeAircraftView_Initialize")
				.AddParam("isNewAircraft", aircraftRepository.IsNewCustomAircraft(AircraftId))
				.AddParam("aircraft", aircraft.ToJson())
				.AddParam("aircraftImage", aircraftImageResolver.GetImageForAircraftId(AircraftId, sessionService.Current.Group.Id, aircraftConfiguration.ME))
				.AddParam("configuration", aircraftConfiguration.ToJson())
				.Run(this);
		}

		public void CustomizeAircraftView_SpeedUnitChanged(int speedUnitVariant, string aircraftConfigurationJson)
		{
			// This works from the page's JSON rather than the stored field, so unsaved edits
			// survive the recalculation and then replace the field.
			aircraftConfiguration = AircraftConfiguration.FromJson(aircraftConfigurationJson);
			aircraftConfiguration.RecalculateSpeedProperties();

			DSCallConfig.SetMethod("customizeAircraftView_ConfigurationUpdated")
				.AddParam("configuration", aircraftConfiguration.ToJson())
				.Run(this);
		}

		public void CustomizeAircraftView_MultiEngineChanged(bool isME)
		{
			// Only the image changes here. The multi-engine flag is not written into
			// aircraftConfiguration.
			DSCallConfig.SetMethod("customizeAircraftView_UpdateImage")
				.AddParam("aircraftImage", aircraftImageResolver.GetImageForAircraftId(AircraftId, sessionService.Current.Group.Id, isME))
				.Run(this);
		}

        public void CustomizeAircraftView_RestoreDefaults()
        {
            aircraftConfiguration = aircraftConfigurationRepository.RestoreDefaults(AircraftId);
            // When RestoreDefaults returns null, the page is not updated but the field still
            // becomes null.
            if(aircraftConfiguration != null)
            {
                DSCallConfig.SetMethod("customizeAircraftView_ConfigurationUpdated")
                    .AddParam("configuration", aircraftConfiguration.ToJson())
                    .Run(this);
            }
        }

		public void CustomizeAircraftView_Save(string aircraftConfigurationJson, string aircraftName)
		{
			if(aircraftRepository.IsNewCustomAircraft(AircraftId))
			{
				aircraft.Name = aircraftName;

				// A blank or whitespace-only name shows a message and returns before anything is
				// saved, so the view stays open.
				if(String.IsNullOrWhiteSpace(aircraft.Name))
				{
					ShowMessage("DrareVia", TextConstants.EMPTY_AIRCRAFT_NAME, "OK");
					return;
				}

				// The aircraft object comes from Loaded, so Save needs Loaded to have run first.
				aircraftRepository.SaveCustomAircraft(aircraft);
			}
			
			var configuration = AircraftConfiguration.FromJson(aircraftConfigurationJson);
			aircraftConfigurationRepository.SaveAircraftConfiguration(configuration, AircraftId);
			
			// IsNewCustomAircraft is asked again after saving, so its answer may differ from the
			// first check. Ids above 1000 always notify; for example, 1001 does and 1000 does not.
			if(aircraftRepository.IsNewCustomAircraft(AircraftId) || AircraftId > 1000)
			{
				ViewUpdater?.Invoke(aircraft.Id);
			}

			Close();
		}

		public void CustomizeAircraftView_Close()
		{
			Close();
		}
	}
}
