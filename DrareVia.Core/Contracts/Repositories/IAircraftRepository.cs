/*
 * Looks up aircraft by id or by group, and stores custom aircraft. Group listings include custom
 * aircraft unless withCustomAircraft is false.
 */
using System.Collections.Generic;
using DrareVia.Core.Models;

namespace DrareVia.Core.Contracts.Repositories
{
    public interface IAircraftRepository
    {
        IEnumerable<Aircraft> GetAircraftByGroupId(int groupId, bool withCustomAircraft = true);
        Aircraft GetAircraftById(int aircraftId);
        Aircraft GetDefaultAircraft(int groupId);
        Aircraft GetFirstAircraftByGroupId(int groupId);
        void SaveCustomAircraft(Aircraft aircraft);
        bool IsNewCustomAircraft(int aircraftId);
    }
}
