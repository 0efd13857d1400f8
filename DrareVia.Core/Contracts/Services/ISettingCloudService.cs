/*
 * Sends the settings to the cloud, returning a Result asynchronously.
 */
using System.Threading.Tasks;
using CommonLibrary.Exceptions;

namespace DrareVia.Core.Contracts.Services
{
    public interface ISettingCloudService
    {
        Task<Result> SendSettingsAsync();
    }
}
