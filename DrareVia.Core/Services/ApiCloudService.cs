/*
 * Talks to a cloud sync endpoint, either uploading a file as a multipart POST or issuing a GET
 * with extra query parameters. Both calls first probe a fixed host for reachability, then build a
 * fresh HttpClient, configure it through InitializeClient and send to a URL from UrlFromAction,
 * which adds the action, hex-encoded credentials, group and app ids. The caller's responseHandler
 * turns the raw response into the result. An unreachable host or any exception becomes a failed
 * Result carrying a message rather than a throw. CheckPreconditions runs the same gate
 * synchronously, after first checking the group's unlock state.
 */
using CommonLibrary.Exceptions;
using CommonLibrary.Extensions;
using CommonLibrary.FileSystem;
using CommonLibrary.Network;
using Polly;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Contracts.Services;
using static DrareVia.Core.Ralrevia.RalreviaHelper;
using DrareVia.Core.Unlock;
using DrareVia.Core.Utils;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using TinyIoC;

namespace DrareVia.Core.Services
{
    public class ApiCloudService : IApiCloudService
    {
        private Reachability reachability;

        private IUserSettingsRepository userSettingsRepository;

        private ISettingsRepository settingsRepository;

        /// <summary>
        /// Every dependency is required by later calls, so a null one throws ArgumentException with
        /// the parameter name as its message.
        /// </summary>
        public ApiCloudService(Reachability reachability, IUserSettingsRepository userSettingsRepository, ISettingsRepository settingsRepository)
        {
            if (reachability == null)
            {
                throw new ArgumentException("reachability");
            }

            if (userSettingsRepository == null)
            {
                throw new ArgumentException("userSettingsRepository");
            }

            if (settingsRepository == null)
            {
                throw new ArgumentException("settingsRepository");
            }

            this.reachability = reachability;
            this.userSettingsRepository = userSettingsRepository;
            this.settingsRepository = settingsRepository;
        }

        /// <summary>
        /// The whole file is read into memory and sent as one form part named "db", with the file's
        /// own name. Read errors, network errors and exceptions thrown by responseHandler are all
        /// caught below and returned as Fail with the exception message.
        /// </summary>
        public async Task<Result<string>> CallApiAsync(string filePath, CloudAction action, Func<HttpResponseMessage, Result<string>> responseHandler)
        {
            bool isHostReachable = await this.reachability.IsHostReachableAsync("http://www.testprep.example/");

            if (!isHostReachable)
            {
                return Result.Fail<string>(TextConstants.CLOUD_REACHABILITY_MESSAGE);
            }

            try
            {
                // A new client per call is disposed when the handler returns, so the handler must
                // finish reading the response before then.
                using (var client = new HttpClient())
                {
                    this.InitializeClient(client);

                    var multipartContent = new MultipartFormDataContent();

                    var streamContent = new ByteArrayContent(DSFile.ReadAllBytes(filePath));
                    streamContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                    {
                        Name = "db",
                        FileName = System.IO.Path.GetFileName(filePath),
                    };

                    multipartContent.Add(streamContent);

                    var response = await client.PostAsync(this.UrlFromAction(action), multipartContent);

                    return responseHandler(response);
                }
            }
            catch (Exception ex)
            {
                return Result.Fail<string>(ex.Message);
            }
        }

        /// <summary>
        /// A GET variant for actions without a file; parameters, when given, are appended to the
        /// query string after the standard fields.
        /// </summary>
        public async Task<Result<string>> CallApiAsync(CloudAction action, Func<HttpResponseMessage, Result<string>> responseHandler, Dictionary<string, string> parameters = null)
        {
            bool isHostReachable = await this.reachability.IsHostReachableAsync("http://www.testprep.example/");

            if (!isHostReachable)
            {
                return Result.Fail<string>(TextConstants.CLOUD_REACHABILITY_MESSAGE);
            }

            try
            {
                using (var client = new HttpClient())
                {
                    this.InitializeClient(client);

                    var response = await client.GetAsync(this.UrlFromAction(action, parameters));

                    return responseHandler(response);
                }
            }
            catch (Exception ex)
            {
                return Result.Fail<string>(ex.Message);
            }
        }

        /// <summary>
        /// The unlock service is resolved from the container at call time. The demo failure returns
        /// before reachability is checked, so a locked group never probes the network.
        /// </summary>
        public Result CheckPreconditions()
        {
            var result = new List<Result>();

            if (TinyIoCContainer.Current.Resolve<IUnlockService>().IsCurrentGroupUnlocked == false)
            {
                result.Add(Result.Fail(TextConstants.CLOUD_SESSION_DEMO_MESSAGE));
            }

            if (result.Count > 0)
            {
                return Result.Combine(result);
            }

            if (this.reachability.IsHostReachable("http://www.testprep.example/"))
            {
                return Result.Ok();
            }

            return Result.Fail(TextConstants.CLOUD_REACHABILITY_MESSAGE);
        }

        private void InitializeClient(HttpClient client)
        {
            // The trailing slash matters: the relative "default.aspx" from UrlFromAction then
            // resolves inside cloudsync/ instead of replacing that segment.
            client.BaseAddress = new Uri("http://www.appmaker.example/script/cloudsync/");

            client.DefaultRequestHeaders.Accept.Clear();
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("*/*"));
        }

        /// <summary>
        /// Email and password are hex-encoded with ToHex and then escaped. The password field is
        /// left out when blank, and device=win is always present. For extra parameters only the
        /// values are escaped, not the keys.
        /// </summary>
        private string UrlFromAction(CloudAction action, Dictionary<string, string> parameters = null)
        {
            var sb = new StringBuilder()
                .Append("default.aspx")
                .Append("?action=" + this.GetActionString(action))
                .Append("&email=" + System.Uri.EscapeDataString(this.userSettingsRepository.Email.ToHex()))
                .Append($"&groupid={this.settingsRepository.GroupId}")
                .Append($"&appid={this.settingsRepository.VersionId}");

            if (!String.IsNullOrWhiteSpace(this.userSettingsRepository.Password))
            {
                sb.Append("&password=" + System.Uri.EscapeDataString(this.userSettingsRepository.Password.ToHex()));
            }

            sb.Append("&device=win");

            // With no extra parameters the URL ends at device=win.
            if (parameters == null)
            {
                return sb.ToString();
            }

            foreach (var parameter in parameters)
            {
                sb.Append("&" + parameter.Key + "=" + System.Uri.EscapeDataString(parameter.Value));
            }

            return sb.ToString();
        }

        private string GetActionString(CloudAction action)
        {
            // Invariant lowercasing keeps the query text the same under any culture, so a value
            // whose text is Sync is sent as action=sync.
            return action.ToString().ToLowerInvariant();
        }
    }
}
