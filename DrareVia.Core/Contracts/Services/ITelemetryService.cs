/*
 * Collects exceptions or named text records, tells whether any exist, and sends them
 * asynchronously.
 */
using System;
using System.Threading.Tasks;
using CommonLibrary.Exceptions;

namespace DrareVia.Core.Contracts.Services
{
    public interface ITelemetryService
    {
        bool HasRecords { get; }

        void Track(Exception exception);
        void Track(string name, string content);

        Task<Result> SendAsync();
    }
}
