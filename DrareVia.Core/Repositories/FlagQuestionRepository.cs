/*
 * Keeps the set of flagged question ids in the user `FLAG` table. Toggling first reads whether the
 * question is flagged, then deletes or inserts to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonLibrary.Extensions;
using DrareVia.Core;
using DrareVia.Core.Contracts.Persistence;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Models;
using static DrareVia.Core.Ralrevia.RalreviaHelper;
using SQLite;

namespace DrareVia.Core.Repositories
{
	public class FlagQuestionRepository : IFlagQuestionRepository
	{
		private IDSPersistence persistence;

		public FlagQuestionRepository(IDSPersistence persistence)
		{
			this.persistence = persistence;
		}

		public IEnumerable<int> GetFlaggedQuestionsIdList()
		{
			return persistence.Context["USER"].RunQuery("SELECT QUESTIONID FROM FLAG").Select(r => Convert.ToInt32(r["QUESTIONID"]));
		}

		public bool IsQuestionFlagged(int questionId)
		{
			return persistence.Context["USER"].GetScalar<int>("SELECT COUNT(QUESTIONID) FROM FLAG WHERE QUESTIONID=?", questionId) > 0;
		}

		/// <summary>
		/// Returns the new state: true means the question is flagged after the call.
		/// </summary>
		public bool ToogleQuestionFlag(int questionId)
		{
			var result = IsQuestionFlagged(questionId);

			if (result)
			{
				persistence.Context["USER"].ExecuteNonQuery("DELETE FROM FLAG WHERE QUESTIONID=?", questionId);
			}
			else
			{
				persistence.Context["USER"].ExecuteNonQuery("INSERT INTO FLAG (QUESTIONID) VALUES(?)", questionId);
			}

			return !result;
		}
	}
}
