/*
 * Picks an image string for an aircraft within a group, optionally for a multi-engine aircraft.
 */
using System;
namespace DrareVia.Core.Contracts.Services
{
    public interface IAircraftImageResolver
    {
        String GetImageForAircraftId(int aircraftId, int groupId, bool isMultiEngine = false);
    }
}
