/*
 * Lists the catalogue groups whose abbreviations appear in `TextConstants.AVAILABLE_GROUPS`, in
 * that array's order. Each group is marked installed when its main database file exists, and
 * unlocked according to the `IUnlockService` resolved from TinyIoC. File paths are built under a
 * folder named after the group abbreviation, in the parent of `DataRootFolder`, and the folder is
 * created when missing. Every id helper goes back through `GetList`, so each call queries and
 * checks again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommonLibrary.FileSystem;
using DrareVia.Core;
using DrareVia.Core.Contracts.Persistence;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Models;
using static DrareVia.Core.Ralrevia.RalreviaHelper;
using DrareVia.Core.Unlock;
using TinyIoC;

namespace DrareVia.Core.Repositories
{
	public class GroupRepository : IGroupRepository
	{
		private const string baseSqlQuery = "SELECT ZGROUPID AS Id, ZGROUPNAME AS Name, ZGROUPABBR AS Abbreviation FROM ZGROUPS";
		private IDSPersistence persistence;
		private ApplicationData applicationData;

		public GroupRepository(IDSPersistence persistence, ApplicationData applicationData)
		{
			this.persistence = persistence;
			this.applicationData = applicationData;
		}

		public Group GetGroupById(int groupId)
		{
			return persistence.RunSingleQuery<Group>(string.Format("{0} WHERE ZGROUPID={1}", baseSqlQuery, groupId));
		}

		public IEnumerable<Group> GetList()
		{
			// Joining with "','" and wrapping the result in quotes produces a quoted list.
			// Example: A and B give ('A','B').
			var sql = "SELECT ZGROUPID AS Id, ZGROUPNAME AS Name, ZGROUPABBR AS Abbreviation FROM ZGROUPS WHERE ZGROUPABBR IN ('" + string.Join("','", TextConstants.AVAILABLE_GROUPS) + "')";
			var result = persistence.RunQuery<Group>(sql);

			foreach (var item in result)
			{
				item.IsInstalled = IsInstalled(item);
				item.IsUnlocked = IsUnlocked(item);
			}

			// Groups are ordered by their position in AVAILABLE_GROUPS rather than by database
			// order.
			return result.OrderBy(g => Array.IndexOf(TextConstants.AVAILABLE_GROUPS, g.Abbreviation));
		}

		public IEnumerable<Group> GetList(IEnumerable<int> ids)
		{
			// Returning early keeps an empty IN () from being built.
			if (ids == null || ids.Count() == 0)
			{
				return new Group[0];
			}

			var sql = string.Format("{0} WHERE ZGROUPID IN (", baseSqlQuery);
			sql += string.Join(",", ids.Select(id => id.ToString()).Distinct().ToArray());
			sql += ")";

			return persistence.RunQuery<Group>(sql);
		}

		public IEnumerable<int> GetAllIds()
		{
			return GetList().Select(x => x.Id).ToArray();
		}

		public IEnumerable<int> GetActivatedIds()
		{
			return GetList().Where(g => IsUnlocked(g)).Select(x => x.Id).ToArray();
		}

		public bool IsUnlocked(Group group)
		{
			return TinyIoCContainer.Current.Resolve<IUnlockService>().IsGroupUnlocked(group.Id);
		}

		public IEnumerable<int> GetInstalledIds()
		{
			return GetInstalled().Select(x => x.Id).ToArray();
		}

		public IEnumerable<int> GetActivatedAndInstalledIds()
		{
			// Union returns each id that is activated, installed or both, once.
			return GetActivatedIds().Union(GetInstalledIds()).ToArray();
		}

		public bool IsInstalled(Group group)
		{
			// The check goes through GetGroupRootFolder, so it also creates the group folder.
			return File.Exists(GetMainDbName(group));
		}

		public IEnumerable<Group> GetInstalled()
		{
			return GetList().Where(g => IsInstalled(g)).ToList();
		}

		public bool IsUserDbExists(Group group)
		{
			return File.Exists(GetUserDbName(group));
		}

		public string GetUserDbName(Group group)
		{
			return Path.Combine(GetGroupRootFolder(group), "GridComCtu.ocx");
		}

		private string GetGroupRootFolder(Group group)
		{
			// The ".." makes the group folder a sibling of DataRootFolder, named by the group
			// abbreviation.
			var result = Path.Combine(applicationData.DataRootFolder, "..", group.Abbreviation);
			DSDirectory.CreateDirectoryIfNotExists(result);

			return result;
		}

		public string GetMainDbName(Group group)
		{
			return Path.Combine(GetGroupRootFolder(group), "GridComCtd.ocx");
		}

		public string GetUpdateDbName(Group group)
		{
			return Path.Combine(GetGroupRootFolder(group), "update.db");
		}
	}
}
