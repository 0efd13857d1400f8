/*
 * Checks the form of the credentials locally and verifies or deletes the account through
 * IApiCloudService. IsValidCredentials runs both checks so that both errors can be reported
 * together, one per line. The cloud methods pass ReadAnswer, which turns the HTTP answer into a
 * Result that succeeds only on status 200.
 */
using System.Collections.Generic;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using CommonLibrary.Exceptions;
using Newtonsoft.Json;
using DrareVia.Core.Contracts.Services;
using DrareVia.Core.Models;
using DrareVia.Core.Utils;

namespace DrareVia.Core.Services
{
    /// <summary>
    /// Checks the form of the cloud credentials here and the account itself with the cloud's account
    /// service, which the saved email and password are sent to.
    /// </summary>
    public class AccountService : IAccountService
    {
        /// <summary>
        /// The length is counted after trimming, so "  abc  " counts 3 and fails.
        /// </summary>
        private const int MinimumPasswordLength = 6;
        private static readonly Regex emailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");

        private IApiCloudService apiCloudService;

        public AccountService(IApiCloudService apiCloudService)
        {
            this.apiCloudService = apiCloudService;
        }

        public Result IsValidCredentials(string email, string password)
        {
            return Result.Combine(new List<Result> { IsValidEmail(email), IsValidPassword(password) });
        }

        public Result IsValidEmail(string email)
        {
            // A null email is checked as empty text, so it fails instead of throwing.
            return emailPattern.IsMatch(email ?? string.Empty)
                ? Result.Ok()
                : Result.Fail("Please enter a valid email address.");
        }

        public Result IsValidPassword(string password)
        {
            return (password ?? string.Empty).Trim().Length >= MinimumPasswordLength
                ? Result.Ok()
                : Result.Fail($"The password must have at least {MinimumPasswordLength} characters.");
        }

        /// <summary>
        /// The account service answers the user's details as JSON, or its refusal as text.
        /// </summary>
        public async Task<Result<User>> IsAccountValidAsync()
        {
            // A failed call keeps its error text, and only a successful answer is deserialized.
            return (await apiCloudService.CallApiAsync(CloudAction.VerifyAccount, ReadAnswer))
                .OnSuccess(json => Result.Ok(JsonConvert.DeserializeObject<User>(json)));
        }

        public async Task<Result> DeleteAccountAsync()
        {
            return await apiCloudService.CallApiAsync(CloudAction.DeleteUserData, ReadAnswer);
        }

        private static Result<string> ReadAnswer(System.Net.Http.HttpResponseMessage response)
        {
            // The body is read before the status is checked, so the text of a refusal becomes the
            // error.
            var text = response.Content.ReadAsStringAsync().Result;
            return response.StatusCode == HttpStatusCode.OK ? Result.Ok(text) : Result.Fail<string>(text);
        }
    }
}
