/*
 * Stores per-question difficulty ratings in the user `COMPLEXITY` table, where Neutral is
 * represented by having no row. `GetQuestionsIdListForSelectedComplexity` concatenates the id
 * lists for each level the session selects, and `ChapterRepository` uses that list as a filter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DrareVia.Core;
using DrareVia.Core.Contracts.Persistence;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Models;
using static DrareVia.Core.Ralrevia.RalreviaHelper;
using DrareVia.Core.Utils;

namespace DrareVia.Core.Repositories
{
	public class QuestionComplexityRepository : IQuestionComplexityRepository
	{
		private IDSPersistence persistence;

		public QuestionComplexityRepository(IDSPersistence persistence)
		{
			this.persistence = persistence;
		}

		public QuestionComplexity GetComplexityByQuestionId(int questionId)
		{
			// The stored integer is cast straight to the enum.
			return (QuestionComplexity)persistence.Context["USER"].GetScalar<int>("SELECT COMPLEXITY FROM COMPLEXITY WHERE QUESTIONID=?", questionId);
		}

		public IEnumerable<int> GetQuestionsIdListForSelectedComplexity(Session session)
		{
			var result = new List<int>();

			if (session.Easy)
			{
				result.AddRange(GetQuestionsIdListForComplexity(QuestionComplexity.Easy));
			}

			if (session.Neutral)
			{
				result.AddRange(GetQuestionsIdListForComplexity(QuestionComplexity.Neutral));
			}

			if (session.Hard)
			{
				result.AddRange(GetQuestionsIdListForComplexity(QuestionComplexity.Hard));
			}

			return result;
		}

		public IEnumerable<int> GetQuestionsIdListForComplexity(QuestionComplexity complexity)
		{
			if (complexity == QuestionComplexity.Easy || complexity == QuestionComplexity.Hard)
			{
				// Easy and Hard are read directly by their numeric enum value.
				return persistence.Context["USER"].RunQuery("SELECT QUESTIONID FROM COMPLEXITY WHERE COMPLEXITY=?", (int)complexity).Select(r => Convert.ToInt32(r["QUESTIONID"]));
			}

			// Neutral ids are derived: first the user ids stored with value 1 or 2 are read, then
			// the catalogue ids outside that set are taken. The two tables live in separate
			// databases, so this takes two queries. Example: if 5 and 9 are rated, the second
			// query uses NOT IN(5,9).
			var questionIds = persistence.Context["USER"].RunQuery("SELECT QUESTIONID FROM COMPLEXITY WHERE COMPLEXITY=1 OR COMPLEXITY=2").Select(r => Convert.ToInt32(r["QUESTIONID"]));
			return persistence.RunQuery("SELECT ZQUESTIONID FROM ZQUESTIONS WHERE ZQUESTIONID NOT IN(" + string.Join(",", questionIds.Select(id => id.ToString()).Distinct().ToArray()) + ")").Select(r => Convert.ToInt32(r["ZQUESTIONID"]));
		}

		public void SetComplexityForQuestionId(int questionId, QuestionComplexity complexity)
		{
			// Neutral clears the rating. Other values are inserted without removing an earlier row,
			// so a second rating on the same question depends on the table's constraints.
			if (complexity == QuestionComplexity.Neutral)
			{
				persistence.Context["USER"].ExecuteNonQuery("DELETE FROM COMPLEXITY WHERE QUESTIONID=?", questionId);
			}
			else
			{
				persistence.Context["USER"].ExecuteNonQuery("INSERT INTO COMPLEXITY (QUESTIONID, COMPLEXITY) VALUES(?, ?)", questionId, (int)complexity);
			}
		}
	}
}
