/*
 * Fetches all messages, or only recent ones, asynchronously as view models wrapped in a Result
 * that can carry a failure.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CommonLibrary.Exceptions;
using DrareVia.Core.ViewModels;

namespace DrareVia.Core.Contracts.Services
{
    public interface IMessageService
    {
        Task<Result<IEnumerable<MessageViewModel>>> GetAllMessagesAsync();
        Task<Result<IEnumerable<MessageViewModel>>> GetRecentMessagesAsync();
    }
}
