/*
 * Keeps the current session and a default one, and saves, loads, lists, renames and deletes
 * sessions by id, either locally or in the cloud. Copying between local and cloud returns a long
 * id inside a Result, and IsCloudSession tells the two kinds apart by id.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CommonLibrary.Exceptions;
using DrareVia.Core.Models;
using DrareVia.Core.ViewModels;

namespace DrareVia.Core.Contracts.Services
{
    public interface ISessionService
    {
        Session Current { get; }
        void SetCurrent(Session session);
        void SetupDefault();
        Session LoadDefault();
        void SaveDefault();
        Task<IEnumerable<SessionViewModel>> GetLocalListAsync();

        Task<Result<IEnumerable<SessionViewModel>>> GetCloudListAsync();

        Task<long> SaveAsync(Session session);
        Task<Result<Session>> LoadAsync(long sessionId);

        Task<Result<long>> CopyToCloudAsync(long sessionId);
        Task<Result<long>> CopyToLocalAsync(long sessionId);

        Task<Result> RenameAsync(long sessionId, string name);
        Task<Result> DeleteAsync(long sessionId);

        bool IsCloudSession(long sessionId);
    }
}
