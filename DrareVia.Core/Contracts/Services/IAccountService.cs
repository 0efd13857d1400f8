/*
 * Validates credentials, email and password synchronously as Result values. It checks the account
 * asynchronously, with the check yielding a User, and can delete the account.
 */
using System.Threading.Tasks;
using CommonLibrary.Exceptions;
using DrareVia.Core.Models;

namespace DrareVia.Core.Contracts.Services
{
    public interface IAccountService
    {
        Result IsValidCredentials(string email, string password);
        Result IsValidEmail(string email);
        Result IsValidPassword(string password);

        Task<Result<User>> IsAccountValidAsync();

        Task<Result> DeleteAccountAsync();
    }
}
