/*
 * Reads question groups as ids or objects, filtered to all, activated, installed, or both
 * activated and installed. It also checks whether a group is unlocked or installed and gives the
 * names of each group's main, user and update databases.
 */
using System.Collections.Generic;
using DrareVia.Core.Models;

namespace DrareVia.Core.Contracts.Repositories
{
    public interface IGroupRepository
    {
        Group GetGroupById(int groupId);

        IEnumerable<Group> GetList();
        IEnumerable<Group> GetList(IEnumerable<int> ids);

        IEnumerable<int> GetAllIds();
        IEnumerable<int> GetActivatedIds();

        IEnumerable<Group> GetInstalled();
        IEnumerable<int> GetInstalledIds();

        IEnumerable<int> GetActivatedAndInstalledIds();

        bool IsUnlocked(Group group);
        bool IsInstalled(Group group);
        bool IsUserDbExists(Group group);

        string GetUserDbName(Group group);
        string GetMainDbName(Group group);
        string GetUpdateDbName(Group group);
    }
}
