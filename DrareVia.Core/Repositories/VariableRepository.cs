/*
 * Returns the names of variables treated as having no value, choosing the query from the group id
 * in settingsRepository. For groups 1 to 6 it selects the given aircraft's variables whose value
 * is 0, empty or NULL; for any other group it returns every variable of aircraft row 1, whatever
 * its value, and aircraftId is not used. Both queries leave out the same four names.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DrareVia.Core.Contracts.Persistence;
using DrareVia.Core.Contracts.Repositories;

namespace DrareVia.Core.Repositories
{
    public class VariableRepository : IVariableRepository
    {
        private IDSPersistence persistence;
        ISettingsRepository settingsRepository;

        public VariableRepository(IDSPersistence persistence, ISettingsRepository settingsRepository)
        {
            this.persistence = persistence;
            this.settingsRepository = settingsRepository;
        }


        public IEnumerable<string> GetEmptyVariablesForAircraftId(int aircraftId)
        {
            string query;

            // Groups 1-6 match the airplane range in SettingsRepository.AircraftType.
            if (settingsRepository.GroupId > 0 && settingsRepository.GroupId < 7) // Airplane
            {
                query = new StringBuilder()
                           .AppendLine("SELECT ZVARNAME")
                           .AppendLine("FROM ZVARIABLES")
                           .AppendLine(string.Format("WHERE ZAIRCRAFT={0}", aircraftId))
                           .AppendLine("AND (ZVARVALUE = 0 OR ZVARVALUE = '' OR ZVARVALUE ISNULL)")
                           .AppendLine("AND ZVARNAME <> '$ME$' AND ZVARNAME <> '$FLAPS$' AND ZVARNAME <> '$RG$' AND ZVARNAME <> '$KNOTS$'")
                           .ToString();
            }
            else
            {
                query = new StringBuilder()
                           .AppendLine("SELECT ZVARNAME")
                           .AppendLine("FROM ZVARIABLES")
                           .AppendLine("WHERE ZAIRCRAFT=1")
                           .AppendLine("AND ZVARNAME <> '$ME$' AND ZVARNAME <> '$FLAPS$' AND ZVARNAME <> '$RG$' AND ZVARNAME <> '$KNOTS$'")
                           .ToString();
            }

            // ToArray runs the query here once, so callers enumerating the result do not hit the
            // database again.
            return persistence.RunQuery(query).Select(r => r["ZVARNAME"].ToString()).ToArray();
        }
    }
}
