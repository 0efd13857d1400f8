/*
 * Lets tasks report a status, a text and a progress value, which is -1 when omitted.
 */
using System;

namespace DrareVia.Core.Network
{
    public enum TaskStatus
    {
        Working,
        Failed,
        Completed,
        Cancelled
    }

    public interface ITaskUI
    {
        void SetStatus(TaskStatus status, String text, float progressValue = -1f);
    }
}
