/*
 * Manages sessions stored in the cloud: it lists them as view models, fetches all of them, and
 * uploads, renames or deletes one by id, each call being awaited.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CommonLibrary.Exceptions;
using DrareVia.Core.ViewModels;

namespace DrareVia.Core.Contracts.Services
{
    public interface ISessionCloudService
    {
        Task<Result<IEnumerable<SessionViewModel>>> GetListAsync();
        Task<Result> GetAllSessionsAsync();
        Task<Result> UploadSessionAsync(long sessionId);
        Task<Result> RenameAsync(long sessionId, string name);
        Task<Result> DeleteAsync(long sessionId);
    }
}
