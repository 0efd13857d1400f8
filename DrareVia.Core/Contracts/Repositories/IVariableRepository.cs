/*
 * Lists the variable strings left empty for a given aircraft id.
 */
using System.Collections.Generic;

namespace DrareVia.Core.Contracts.Repositories
{
    public interface IVariableRepository
    {
        IEnumerable<string> GetEmptyVariablesForAircraftId(int aircraftId);
    }
}
