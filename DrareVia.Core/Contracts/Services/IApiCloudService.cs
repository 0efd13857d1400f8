/*
 * Calls a cloud API action with either a file path or optional string parameters. A function
 * supplied by the caller turns the HTTP response into a string Result, and CheckPreconditions
 * returns its own Result synchronously.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using CommonLibrary.Exceptions;
using DrareVia.Core.Utils;

namespace DrareVia.Core.Contracts.Services
{
    public interface IApiCloudService
    {
        Task<Result<String>> CallApiAsync(String filePath, CloudAction action, Func<HttpResponseMessage, Result<String>> mapResponse);
        Task<Result<String>> CallApiAsync(CloudAction action, Func<HttpResponseMessage, Result<String>> responseHandler, Dictionary<String, String> parameters = null);
        Result CheckPreconditions();
    }
}
