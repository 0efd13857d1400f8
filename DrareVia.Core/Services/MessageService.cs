/*
 * Fetches app messages by posting a JSON description of the app, install and user as form field
 * "p". The raw response text is cached in user settings, and that cache is used whenever the
 * request or parsing throws. Parsing always appends a privacy message and sorts critical messages
 * first, then high-priority ones, then newest by date. GetRecentMessagesAsync builds on
 * GetAllMessagesAsync and drops messages whose Guid is in the viewed list.
 */
using CommonLibrary.Exceptions;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Contracts.Services;
using DrareVia.Core.Models;
using DrareVia.Core.ViewModels;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace DrareVia.Core.Services
{
    public class MessageService : IMessageService
    {
        private ApplicationData applicationData;

        private IUserSettingsRepository userSettingsRepository;

        private ISessionService sessionService;

        private ISettingsRepository settingsRepository;

        public MessageService(ApplicationData applicationData, ISessionService sessionService, IUserSettingsRepository userSettingsRepository, ISettingsRepository settingsRepository)
        {
            this.applicationData = applicationData;
            this.sessionService = sessionService;
            this.settingsRepository = settingsRepository;
            this.userSettingsRepository = userSettingsRepository;
        }

        public async Task<Result<IEnumerable<MessageViewModel>>> GetAllMessagesAsync()
        {
            // Built outside the try, so an exception while gathering options, such as reading the
            // current session's test, is not turned into the cached fallback.
            var options = this.GetMessageOptions();

            try
            {
                using (var client = new HttpClient())
                {
                    var json = JsonConvert.SerializeObject(options);
                    var content = new MultipartFormDataContent();
                    content.Add(new StringContent(json), "p");
                    var response = await client.PostAsync("http://www.appmaker.example/script/appmessages/default.aspx", content);
                    // The status code is not checked. A non-success body goes to the parser, and
                    // if parsing throws, the catch falls back to the cache.
                    var responseText = await response.Content.ReadAsStringAsync();
                    var orderedMessages = this.GetOrderedMessagesFromJson(responseText);
                    // A parsed list always contains at least the privacy message, so this branch
                    // is taken for any non-blank body. The cache is cleared only when the body is
                    // blank.
                    if (orderedMessages.Any())
                    {
                        this.userSettingsRepository.CachedMessagesJson = responseText;
                    }
                    else
                    {
                        this.userSettingsRepository.CachedMessagesJson = string.Empty;
                    }

                    return Result.Ok(orderedMessages);
                }
            }
            catch
            {
                // fall back to cached messages
                if (string.IsNullOrWhiteSpace(this.userSettingsRepository.CachedMessagesJson))
                {
                    // With no cache the result is Ok with an empty list, without even the privacy
                    // message.
                    return Result.Ok<IEnumerable<MessageViewModel>>(new List<MessageViewModel>());
                }

                return Result.Ok(this.GetOrderedMessagesFromJson(this.userSettingsRepository.CachedMessagesJson));
            }
        }

        private IEnumerable<MessageViewModel> GetOrderedMessagesFromJson(string json)
        {
            if (string.IsNullOrWhiteSpace(json))
            {
                return new List<MessageViewModel>();
            }

            // Dates in the payload are read as month-day-year with a 24-hour time, in the pattern
            // given here.
            var messages = JsonConvert.DeserializeObject<IEnumerable<MessageViewModel>>(json, new IsoDateTimeConverter() { DateTimeFormat = "MM-dd-yyyy HH:mm:ss" }).ToList();
            messages.Add(MessageViewModel.GetPrivacyMessage(this.userSettingsRepository));
            // Booleans sort false before true, so descending order puts critical and high messages
            // first. The sort is deferred and runs again each time the result is enumerated.
            return messages.OrderByDescending(m => m.IsCritical).ThenByDescending(m => m.IsHigh).ThenByDescending(m => m.Date);
        }

        public async Task<Result<IEnumerable<MessageViewModel>>> GetRecentMessagesAsync()
        {
            var result = await this.GetAllMessagesAsync();
            if (result.IsFailure)
            {
                // GetAllMessagesAsync shown here only returns Ok, so this branch just passes a
                // failure through if one ever arrives.
                return result;
            }

            var viewedMessagesIds = this.userSettingsRepository.ViewedMessagesIds;
            // Where is deferred, so the viewed-id check runs when the caller enumerates, against
            // the collection captured here.
            return Result.Ok(result.Value.Where(m => !viewedMessagesIds.Contains(m.Guid)));
        }

        /// <summary>
        /// The date fields are sent as invariant ten-digit year-month-day-hour strings, so minutes
        /// and seconds are dropped.
        /// </summary>
        private MessageOptions GetMessageOptions()
        {
            return new MessageOptions
            {
                OSVersion = Environment.OSVersion.ToString(),
                AppName = "RR",
                AppVersion = this.applicationData.ApplicationVersion,
                RalreviaId = this.settingsRepository.VersionId.ToString(),
                GroupId = this.settingsRepository.GroupId.ToString(),
                TestId = this.sessionService.Current.Test.Id.ToString(),
                DatabaseVersion = this.settingsRepository.DateOfRelease.ToString("yyyyMMddHH", CultureInfo.InvariantCulture),
                UserEmail = this.userSettingsRepository.Email,
                LastUpdate = this.userSettingsRepository.LastUpdateDate.ToString("yyyyMMddHH", CultureInfo.InvariantCulture),
                LastSync = this.userSettingsRepository.LastSyncDate.ToString("yyyyMMddHH", CultureInfo.InvariantCulture),
                Platform = "WIN"
            };
        }
    }
}
