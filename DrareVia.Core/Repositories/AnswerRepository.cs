/*
 * Returns the catalogue answer text for a question. For aircraft ids below 1000 the lookup is
 * filtered by aircraft. Any higher id, such as a custom aircraft numbered from 10001, ignores the
 * aircraft and takes whatever answer `GetScalar` reads first from the grouped answers.
 */
using DrareVia.Core;
using DrareVia.Core.Contracts.Persistence;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Models;
using static DrareVia.Core.Ralrevia.RalreviaHelper;

namespace DrareVia.Core.Repositories
{
	public class AnswerRepository : IAnswerRepository
	{
		private IDSPersistence persistence;

		public AnswerRepository(IDSPersistence persistence)
		{
			this.persistence = persistence;
		}

		public string GetAnswerTextByQuestionId(int questionId, int aircraftId)
		{
			string sql;

			if (aircraftId < 1000)
			{
				sql = string.Format("SELECT ZANSWERTEXT FROM ZQUESTIONSAIRS WHERE ZQUESTIONID={0} AND ZAIRCRAFTID ={1} GROUP BY ZANSWERTEXT", questionId, aircraftId);
			}
			else
			{
				sql = string.Format("SELECT ZANSWERTEXT FROM ZQUESTIONSAIRS WHERE ZQUESTIONID={0} GROUP BY ZANSWERTEXT", questionId);
			}

			return persistence.GetScalar<string>(sql);
		}
	}
}
