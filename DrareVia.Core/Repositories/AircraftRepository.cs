/*
 * Reads aircraft from two places and merges them: a built-in catalogue table queried through
 * `persistence` itself, and a user `AIRCRAFT` table reached through `persistence.Context["USER"]`.
 * A group id is turned into a fixed set of catalogue ids by a switch. Custom aircraft are numbered
 * from 10001 upward, or one past the highest stored id once that is at least 1000.
 * `GetFirstAircraftByGroupId` and `GetDefaultAircraft` both build on the group list.
 * `SaveCustomAircraft` stores the id and name it is given, such as the id offered by the
 * placeholder entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DrareVia.Core;
using DrareVia.Core.Contracts.Persistence;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Models;
using static DrareVia.Core.Ralrevia.RalreviaHelper;
using SQLite;

namespace DrareVia.Core.Repositories
{
	public class AircraftRepository : IAircraftRepository
	{
		private IDSPersistence persistence;
		private ISettingsRepository settingsRepository;

		public AircraftRepository(IDSPersistence persistence, ISettingsRepository settingsRepository)
		{
			this.persistence = persistence;
			this.settingsRepository = settingsRepository;
		}

		public IEnumerable<Aircraft> GetAircraftByGroupId(int groupId, bool withCustomAircraft = true)
		{
			var sql = "";
			// The base text ends in WHERE, so each case must append a condition, and each suffix
			// starts with a space to keep the words apart.
			var baseSql = "SELECT ZAIRNAME AS Name, ZAIRID As Id FROM ZAIRS WHERE";

			// Group ids not listed here, and 10, 12, 14 and 15, leave sql empty. Example: group 8
			// selects only ZAIRID 12, while group 10 gets no query at all.
			switch (groupId)
			{
				case 1:
					sql = baseSql + " ZAIRID = 2 OR ZAIRID = 3 OR ZAIRID = 26 OR ZAIRID = 4 OR ZAIRID = 6 OR ZAIRID = 5 OR ZAIRID = 27 OR ZAIRID = 24 OR ZAIRID = 25 OR ZAIRID = 8 OR ZAIRID = 22 OR ZAIRID = 21 OR ZAIRID = 20 OR ZAIRID = 20 OR ZAIRID = 1";
					break;
				case 2:
					sql = baseSql + " ZAIRID = 2 OR ZAIRID = 3 OR ZAIRID = 26 OR ZAIRID = 4 OR ZAIRID = 6 OR ZAIRID = 5 OR ZAIRID = 27 OR ZAIRID = 24 OR ZAIRID = 25 OR ZAIRID = 8 OR ZAIRID = 22 OR ZAIRID = 21 OR ZAIRID = 20 OR ZAIRID = 7 OR ZAIRID = 20";
					break;
				case 3:
					sql = baseSql + " ZAIRID = 2 OR ZAIRID = 3 OR ZAIRID = 26 OR ZAIRID = 4 OR ZAIRID = 6 OR ZAIRID = 5 OR ZAIRID = 27 OR ZAIRID = 24 OR ZAIRID = 25 OR ZAIRID = 8 OR ZAIRID = 22 OR ZAIRID = 21 OR ZAIRID = 20 OR ZAIRID = 7 OR ZAIRID = 20";
					break;
				case 4:
					sql = baseSql + " ZAIRID = 13 OR ZAIRID = 12 OR ZAIRID = 23 OR ZAIRID = 9 OR ZAIRID = 11 OR ZAIRID = 10";
					break;
				case 5:
					sql = baseSql + " ZAIRID = 2 OR ZAIRID = 3 OR ZAIRID = 26 OR ZAIRID = 4 OR ZAIRID = 6 OR ZAIRID = 5 OR ZAIRID = 27 OR ZAIRID = 24 OR ZAIRID = 25 OR ZAIRID = 8 OR ZAIRID = 22 OR ZAIRID = 21 OR ZAIRID = 20 OR ZAIRID = 7 OR ZAIRID = 20";
					break;
				case 6:
					sql = baseSql + " ZAIRID = 13 OR ZAIRID = 12 OR ZAIRID = 23 OR ZAIRID = 9 OR ZAIRID = 11 OR ZAIRID = 10";
					break;
				case 7:
				case 13:
				case 16:
				case 17:
				case 100:
					sql = baseSql + " ZAIRID = 1";
					break;
				case 8:
				case 9:
				case 11:
					sql = baseSql + " ZAIRID = 12";
					break;
				case 10:
					break;
				case 12:
					break;
				case 15:
					break;
				case 14:
					break;
			}

			var result = new List<Aircraft>();

			// With no condition the method returns an empty list, and custom aircraft are left out
			// even when withCustomAircraft is true.
			if (string.IsNullOrWhiteSpace(sql))
			{
				return result;
			}

			result.AddRange(persistence.RunQuery<Aircraft>(sql));

			if (withCustomAircraft)
			{
				// User aircraft follow the catalogue rows, and the placeholder entry comes last.
				// The placeholder carries the next free custom id, and `IsNewCustomAircraft`
				// recognises that id.
				result.AddRange(persistence.Context["USER"].RunQuery<Aircraft>("SELECT ID AS Id, NAME AS Name FROM AIRCRAFT"));
				var newCustomAircraft = new Aircraft() { Name = "[---Custom Aircraft---]", Id = GetCustomAircraftId() };
				result.Add(newCustomAircraft);
			}

			return result;
		}

		public Aircraft GetAircraftById(int aircraftId)
		{
			var sql = string.Format("SELECT ZAIRNAME AS Name, ZAIRID As Id FROM ZAIRS WHERE ZAIRID={0}", aircraftId);
			// The user table is read only when the catalogue lookup returns null, which is how
			// custom ids such as 10001 are resolved.
			var result = persistence.RunSingleQuery<Aircraft>(sql) ?? persistence.Context["USER"].RunSingleQuery<Aircraft>(string.Format("SELECT NAME AS Name, ID As Id FROM AIRCRAFT WHERE ID={0}", aircraftId));

			return result;
		}

		public Aircraft GetDefaultAircraft(int groupId)
		{
			// we don't wish to use Robinson "563" as the default aircraft when selecting "Pilot" for this stripped down, "non-instrument applicable" Group of RR
			if (new int[] { 1, 2, 3, 5 }.Contains(groupId))
			{
				return GetAircraftById(2);
			}
			else
			{
				// Groups that yield no query give an empty list here, so the result is null.
				return GetAircraftByGroupId(groupId, false).FirstOrDefault();
			}
		}

		public Aircraft GetFirstAircraftByGroupId(int groupId)
		{
			// The default call includes custom aircraft and the placeholder id in this list.
			var ids = GetAircraftByGroupId(groupId).Select(a => a.Id).ToArray();
			// The inner query gives one row per listed aircraft that has at least one non-empty
			// answer. The outer query returns the smallest such id and the number of those
			// aircraft. Example: if ids 12 and 13 both have answers, the result is Id 12 and
			// QuestionCount 2, and `ChapterRepository` uses that count in its HAVING clause.
			var sql = new StringBuilder()
				.AppendLine("SELECT MIN(ZAIRID) AS Id, COUNT(*) AS QuestionCount")
				.AppendLine("FROM (SELECT ZAIRS.ZAIRID FROM ZAIRS INNER JOIN ZQUESTIONSAIRS ON ZAIRS.ZAIRID=ZQUESTIONSAIRS.ZAIRCRAFTID")
				.AppendLine("WHERE ZAIRID IN (" + String.Join(",", ids.Select(id => id.ToString()).Distinct().ToArray()) + ")")
				.AppendLine("AND ZQUESTIONSAIRS.ZANSWERTEXT <> '' ")
				.AppendLine("GROUP BY ZAIRS.ZAIRID) AS q")
				.ToString();

			var result = persistence.RunQuery<Aircraft>(sql);

			return result.FirstOrDefault();
		}

		public bool IsNewCustomAircraft(int aircraftId)
		{
			// This is true only for the id the placeholder would get, until a custom aircraft with
			// that id is saved.
			return aircraftId == GetCustomAircraftId();
		}

		public void SaveCustomAircraft(Aircraft aircraft)
		{
			persistence.Context["USER"].ExecuteNonQuery("INSERT INTO AIRCRAFT (ID, NAME) VALUES(?, ?)", aircraft.Id, aircraft.Name);
		}

		private int GetCustomAircraftId()
		{
			var result = 0;

			// MAX is read only when rows exist, because on an empty table it yields NULL.
			if (persistence.Context["USER"].GetScalar<int>("SELECT COUNT(ID) FROM AIRCRAFT") > 0)
			{
				result = persistence.Context["USER"].GetScalar<int>("SELECT MAX(ID) FROM AIRCRAFT");
			}

			// Example: an empty table gives 10001, a maximum of 10001 gives 10002, and a maximum
			// of 500 gives 10001.
			if (result >= 1000)
			{
				return result + 1;
			}

			return 10001;
		}
	}
}
