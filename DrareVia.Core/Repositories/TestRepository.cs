using System.Collections.Generic;
using System.Linq;
using DrareVia.Core.Contracts.Persistence;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Models;

namespace DrareVia.Core.Repositories
{
    public class TestRepository : ITestRepository
    {
        private IDSPersistence persistence;

        /// <summary>
        /// Shared SELECT; every method appends its WHERE or ORDER BY to this text.
        /// </summary>
        private string baseQuery = "SELECT ZTESTID AS Id, ZTESTNAME AS Name, ZGROUPID As GroupId FROM ZTESTS";

        public TestRepository(IDSPersistence persistence)
        {
            this.persistence = persistence;
        }

        /// <summary>
        /// Returns first Test in sort by order.
        /// </summary>
        public Test GetDefaultTest()
        {
            // Returns null if there are no tests.
            return persistence.RunQuery<Test>(baseQuery + " ORDER BY ZSORTBY").FirstOrDefault();
        }

        public Test GetTestById(int testId)
        {
            return persistence.RunSingleQuery<Test>(string.Format("{0} WHERE ZTESTID={1}", baseQuery, testId));
        }

        /// <summary>
        /// Returns list of tests attached to group with specified id.
        /// </summary>
        /// <param name="groupId">specified id of group</param>
        public IEnumerable<Test> GetTestsForGroupId(int groupId)
        {
            return persistence.RunQuery<Test>(string.Format("{0} WHERE ZGROUPID={1} ORDER BY ZSORTBY", baseQuery, groupId));
        }

        /// <summary>
        /// Returns list of tests attached to group with specified ids.
        /// </summary>
        /// <param name="groupIds">specified ids of group</param>
        public IEnumerable<Test> GetTestsForGroupIds(int[] groupIds)
        {
            // An empty groupIds array gives "IN ( )", which SQLite rejects. Results are grouped by
            // ZGROUPID and then ordered within each group.
            var query = baseQuery + " WHERE ZGROUPID IN ( " + string.Join(", ", groupIds.Select(id => id.ToString()).Distinct().ToArray()) + " ) " + " ORDER BY ZGROUPID, ZSORTBY";
            return persistence.RunQuery<Test>(query);
        }
    }
}
