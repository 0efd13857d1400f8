/*
 * Finds a test by id, the default test, or all tests for one or several group ids.
 */
using System.Collections.Generic;
using DrareVia.Core.Models;

namespace DrareVia.Core.Contracts.Repositories
{
    public interface ITestRepository
    {
        Test GetTestById(int testId);
        Test GetDefaultTest();
        IEnumerable<Test> GetTestsForGroupId(int groupId);
        IEnumerable<Test> GetTestsForGroupIds(int[] groupIds);
    }
}
