/*
 * Refreshes local data from the cloud. It fetches all sessions, then reloads the default session
 * and records the sync time. Both of those local steps happen only when the fetch succeeds. A
 * failed fetch returns its result unchanged, so LastSyncDate keeps its previous value.
 */
using CommonLibrary.Exceptions;
using CommonLibrary.Extensions;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Contracts.Services;
using System;
using System.Threading.Tasks;

namespace DrareVia.Core.Services
{
    public class SyncCloudService : ISyncCloudService
    {
        private IUserSettingsRepository userSettingsRepository;
        private ISessionCloudService sessionCloudService;
        private ISessionService sessionService;

        public SyncCloudService(ISessionCloudService sessionCloudService, ISessionService sessionService, IUserSettingsRepository userSettingsRepository)
        {
            if (sessionCloudService == null)            
                throw new ArgumentException("sessionCloudService");
            
            if (sessionService == null)
                throw new ArgumentException("sessionService");          
            this.sessionCloudService = sessionCloudService;
            this.sessionService = sessionService;
            this.userSettingsRepository = userSettingsRepository;
        }

        public async Task<Result> SyncUserDataAsync()
        {
            var result = await sessionCloudService.GetAllSessionsAsync();
            if (result.IsFailure)
                return result;

            sessionService.LoadDefault();
            // Stamped with local time, not UTC.
            userSettingsRepository.LastSyncDate = DateTime.Now;

            return result;
        }
    }
}
