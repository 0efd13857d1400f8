/*
 * Reads chapters from the catalogue and keeps each session's chapter selection in the user
 * `CHAPTER` table. `GetChapterListForSelectedOptions` builds one SQL string from the session. It
 * chooses a join form by aircraft kind, then appends filters from the variable, flag and
 * complexity repositories and from the unlock service, and finally groups by the chapter sort
 * column to give chapters with question counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CommonLibrary.Extensions;
using DrareVia.Core;
using DrareVia.Core.Contracts.Persistence;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Models;
using static DrareVia.Core.Ralrevia.RalreviaHelper;
using DrareVia.Core.Unlock;
using DrareVia.Core.Utils;
using SQLite;
using TinyIoC;

namespace DrareVia.Core.Repositories
{
	public class ChapterRepository : IChapterRepository
	{
		private IDSPersistence persistence;
		private IAircraftRepository aircraftRepository;
		private IVariableRepository variableRepository;
		private IFlagQuestionRepository flagQuestionRepository;
		private IQuestionComplexityRepository questionComplexityRepository;
		/// <summary>
		/// The text has no WHERE clause, so callers append a WHERE or JOIN clause of their own.
		/// </summary>
		private string baseSql = "SELECT ZCHAPTERID AS Id, ZCHAPTERNAME AS Name FROM ZCHAPTERS";

		public ChapterRepository(IDSPersistence persistence, IAircraftRepository aircraftRepository, IVariableRepository variableRepository,
			IFlagQuestionRepository flagQuestionRepository, IQuestionComplexityRepository questionComplexityRepository)
		{
			this.persistence = persistence;
			this.aircraftRepository = aircraftRepository;
			this.variableRepository = variableRepository;
			this.flagQuestionRepository = flagQuestionRepository;
			this.questionComplexityRepository = questionComplexityRepository;
		}

		public Chapter GetChapterById(int chapterId)
		{
			return persistence.RunQuery<Chapter>(string.Format("{0} WHERE ZCHAPTERS.ZCHAPTERID={1}", baseSql, chapterId)).FirstOrDefault();
		}

		public Chapter GetChapterByQuestionId(int questionId, int testId)
		{
			// The JOIN has no ON clause, so the join condition is written in the WHERE part.
			var sql = string.Format("{0} JOIN ZQUESTIONSTESTS WHERE ZQUESTION = {1} AND ZQUESTIONSTESTS.ZLINKCHAPTER = ZCHAPTERS.ZCHAPTERID AND ZTEST={2}", baseSql, questionId, testId);
			return persistence.RunQuery<Chapter>(sql).FirstOrDefault();
		}

		public IEnumerable<Chapter> GetChaptersList(int[] ids)
		{
			// Returning early keeps an empty IN () from being built.
			if (ids == null || ids.Length == 0)
			{
				return new Chapter[0];
			}

			var sql = string.Format("{0} WHERE ZCHAPTERS.ZCHAPTERID IN (", baseSql);
			sql += string.Join(",", ids.Select(id => id.ToString()).Distinct().ToArray());
			sql += ")";

			return persistence.RunQuery<Chapter>(sql);
		}

		public IEnumerable<Chapter> GetUserSelectedChapters(long sessionId)
		{
			var records = persistence.Context["USER"].RunQuery(string.Format("SELECT CHAPTERID FROM CHAPTER WHERE SESSIONID={0}", sessionId));
			var ids = records.Select(c => Convert.ToInt32(c["CHAPTERID"])).ToArray();

			return GetChaptersList(ids);
		}

		public IEnumerable<Chapter> GetChapterListForSelectedOptions(Session session)
		{
			var sql = new StringBuilder();

			// Custom aircraft have no rows of their own, so they are matched against the aircraft
			// of the whole group.
			if (session.Aircraft.Id > 1000)
			{
				var aircraftIds = aircraftRepository.GetAircraftByGroupId(session.Group.Id).Select(a => a.Id).ToArray();
				var firstAircraft = aircraftRepository.GetFirstAircraftByGroupId(session.Group.Id);
				// A question passes when its non-empty answers across the group's aircraft,
				// grouped by answer length, reach firstAircraft.QuestionCount. Example: with a
				// count of 3, answers of lengths 10, 10 and 10 form one group of 3 and pass, while
				// 10, 10 and 12 form groups of 2 and 1 and fail. The rows are then limited to one
				// aircraft so each question is counted once.
				sql.AppendLine("SELECT ZCHAPTERS.ZCHAPTERNAME  AS Name, ZCHAPTERS.ZCHAPTERID AS Id, COUNT(ZQUESTIONS.ZQUESTIONID) AS QuestionCount")
					.AppendLine("FROM ZCHAPTERS INNER JOIN ZQUESTIONSTESTS ON ZCHAPTERS.ZCHAPTERID=ZQUESTIONSTESTS.ZLINKCHAPTER")
					.AppendLine("INNER JOIN ZQUESTIONS ON ZQUESTIONS.ZQUESTIONID=ZQUESTIONSTESTS.ZQUESTIONID")
					.AppendLine("INNER JOIN ZQUESTIONSAIRS ON ZQUESTIONS.ZQUESTIONID=ZQUESTIONSAIRS.ZQUESTIONID")
					.AppendLine("INNER JOIN (SELECT ZQUESTIONID FROM ZQUESTIONSAIRS")
					.AppendLine("WHERE ZAIRCRAFTID IN (" + string.Join(",", aircraftIds.Select(id => id.ToString()).Distinct().ToArray()) + ") AND ZANSWERTEXT <> '' ")
					.AppendLine("GROUP BY ZQUESTIONID, Length(ZANSWERTEXT) HAVING COUNT(*)=" + firstAircraft.QuestionCount + ") AS qryAirs")
					.AppendLine("ON ZQUESTIONS.ZQUESTIONID=qryAirs.ZQUESTIONID ")
					.AppendLine(string.Format("WHERE ZQUESTIONSTESTS.ZTESTID={0} AND ZAIRCRAFTID={1}", session.Test.Id, firstAircraft.Id));
			}
			else
			{
				// For catalogue aircraft the join conditions sit in the WHERE clause, restricted
				// to the session's aircraft and test.
				sql.AppendLine("SELECT ZCHAPTERS.ZCHAPTERNAME AS Name, ZCHAPTERS.ZCHAPTERID AS Id, COUNT(ZQUESTIONS.ZQUESTIONID) AS QuestionCount")
					.AppendLine("FROM ZCHAPTERS, ZQUESTIONS, ZQUESTIONSAIRS, ZQUESTIONSTESTS")
					.AppendLine("WHERE ZQUESTIONS.ZQUESTIONID=ZQUESTIONSAIRS.ZQUESTIONID")
					.AppendLine("AND ZQUESTIONS.ZQUESTIONID=ZQUESTIONSTESTS.ZQUESTIONID")
					.AppendLine("AND ZCHAPTERS.ZCHAPTERID=ZQUESTIONSTESTS.ZLINKCHAPTER ")
					.AppendLine(string.Format("AND (ZQUESTIONSAIRS.ZAIRCRAFTID={0})", session.Aircraft.Id))
					.AppendLine(string.Format("AND (ZQUESTIONSTESTS.ZTESTID={0})", session.Test.Id));
			}

			// Both branches end inside a WHERE clause, so each later filter starts with AND.
			// Questions whose question or answer text contains a variable that is empty for this
			// aircraft are excluded.
			foreach (var variable in variableRepository.GetEmptyVariablesForAircraftId(session.Aircraft.Id))
			{
				sql.AppendLine("AND NOT ((ZQUESTIONSAIRS.ZANSWERTEXT LIKE '%" + variable + "%' ) OR (ZQUESTIONS.ZQUESTIONTEXT LIKE '%" + variable + "%' ))");
			}

			if (!string.IsNullOrWhiteSpace(session.SearchText))
			{
				// The search text goes through ToSqliteSafe before it is placed in both LIKE
				// patterns.
				sql.AppendLine("AND ((ZQUESTIONSAIRS.ZANSWERTEXT LIKE '%" + session.SearchText.ToSqliteSafe() + "%' ) OR (ZQUESTIONS.ZQUESTIONTEXT LIKE '%" + session.SearchText.ToSqliteSafe() + "%'))");
			}

			if (session.FlaggedOnly)
			{
				var ids = flagQuestionRepository.GetFlaggedQuestionsIdList();
				sql.AppendLine("AND ZQUESTIONS.ZQUESTIONID IN (" + string.Join(",", ids.Select(id => id.ToString()).Distinct().ToArray()) + ")");
			}

			// This filter is always applied, so when no complexity level is selected the id list
			// is empty and no question id can match.
			var complexitiesIds = questionComplexityRepository.GetQuestionsIdListForSelectedComplexity(session);
			sql.AppendLine("AND ZQUESTIONS.ZQUESTIONID IN (" + string.Join(",", complexitiesIds.Select(id => id.ToString()).Distinct().ToArray()) + ")");

			// if the Group is locked, then limit the Questions to match those Questions that are given in the in-app-purchase "trial" demo set
			// prior to the end-user purchasing such an in-app-purchase
			if (!TinyIoCContainer.Current.Resolve<IUnlockService>().IsCurrentGroupUnlocked)
			{
				// Only question ids divisible by 20 remain. Example: 40 is kept and 41 is dropped.
				sql.AppendLine("AND ZQUESTIONS.ZQUESTIONID % 20 = 0");
			}

			// Each ZSORTBY value gives one row, and its QuestionCount counts the joined rows left
			// in that group.
			sql.AppendLine("GROUP BY ZCHAPTERS.ZSORTBY");

			return persistence.RunQuery<Chapter>(sql.ToString());
		}

		public void SaveUserSelectedChapters(int[] chaptersIds, long sessionId)
		{
			// The old selection is removed first, so the array replaces it rather than adding to
			// it. INSERT OR REPLACE absorbs any repeated chapter id.
			RemoveAllForSession(sessionId);

			var query = new List<string>();

			foreach (var chapterId in chaptersIds)
			{
				query.Add(string.Format("INSERT OR REPLACE INTO CHAPTER (SESSIONID, CHAPTERID) VALUES ({0},{1})", sessionId, chapterId));
			}

			persistence.Context["USER"].RunBatch(query);
		}

		private void RemoveAllForSession(long sessionId)
		{
			persistence.Context["USER"].ExecuteNonQuery("DELETE FROM CHAPTER WHERE SESSIONID=?", sessionId);
		}
	}
}
