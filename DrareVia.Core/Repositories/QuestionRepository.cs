/*
 * Builds SQLite queries that pick question ids for a quiz session, and stores or restores the
 * order of questions a user selected. GetQuestionListForSelectedOptions assembles one SQL
 * statement step by step. It starts with a base query that ends inside a WHERE clause, adds AND
 * filters for empty variables, search text, chapters, flags, complexity and demo mode, then
 * appends an ORDER BY. Question data comes from the default persistence context, while saved
 * selections live in the "USER" context. Restoring a saved session reads ordinals from the USER
 * context and then loads the questions through GetQuestionList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CommonLibrary.Extensions;
using DrareVia.Core.Contracts.Persistence;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Models;
using DrareVia.Core.Unlock;
using DrareVia.Core.Utils;
using SQLite;
using TinyIoC;

namespace DrareVia.Core.Repositories
{
    public class QuestionRepository : IQuestionRepository
    {
        private IDSPersistence persistence;
        private IAircraftRepository aircraftRepository;
        private IVariableRepository variableRepository;
        private IFlagQuestionRepository flagQuestionRepository;
        private IQuestionComplexityRepository questionComplexityRepository;

        public QuestionRepository(IDSPersistence persistence, IAircraftRepository aircraftRepository, IVariableRepository variableRepository,
                                  IFlagQuestionRepository flagQuestionRepository, IQuestionComplexityRepository questionComplexityRepository)
        {
            this.persistence = persistence;
            this.aircraftRepository = aircraftRepository;
            this.variableRepository = variableRepository;
            this.flagQuestionRepository = flagQuestionRepository;
            this.questionComplexityRepository = questionComplexityRepository;
        }

        /// <summary>
        /// Получает список вопросов по идентификаторам
        /// </summary>
        /// <param name="ids">Массив идентификаторов</param>
        public IEnumerable<Question> GetQuestionList(int[] ids)
        {
            // A null or empty array returns an empty array without running a query, which also
            // keeps the IN list from being empty.
            if (ids == null || ids.Length == 0)
                return new Question[] {};

            // Only the id column is selected, so other Question members keep their defaults.
            // Duplicate ids are dropped, and rows come back in whatever order the database returns
            // them.
            string query = "SELECT ZQUESTIONID AS Id FROM ZQUESTIONS WHERE ZQUESTIONID IN (" + string.Join(",", ids.Select(id => id.ToString()).ToArray().Distinct()) + ")";

            return persistence.RunQuery<Question>(query);
        }

        public IEnumerable<Question> GetQuestionListForSelectedOptions(Session session)
        {
            StringBuilder query = new StringBuilder();

            // Получение вопросов для путешествующего пилота
            if ( session.Aircraft.Id > 1000 )
            {
                // Aircraft ids above 1000 take the group path. Questions are selected through the
                // first aircraft of the session's group, but only those that pass the qryAirs
                // subquery across every aircraft the group lookup returns.
                int[] ids = aircraftRepository.GetAircraftByGroupId(session.Group.Id, true).Select(a => a.Id).ToArray();
                Aircraft firstAircraft = aircraftRepository.GetFirstAircraftByGroupId(session.Group.Id);

                // The qryAirs subquery groups non-empty answers by question id and answer length,
                // and keeps a question only when one length occurs exactly
                // firstAircraft.QuestionCount times. For example, with a QuestionCount of 3, a
                // question whose answers have length 12 on three aircraft passes, while one with
                // lengths 12, 12 and 15 does not.
                query
                    .AppendLine("SELECT ZQUESTIONSTESTS.ZQUESTIONID AS Id, ZQUESTIONSTESTS.ZLINKCHAPTER")
                    .AppendLine("FROM ZCHAPTERS INNER JOIN ZQUESTIONSTESTS ON ZCHAPTERS.ZCHAPTERID=ZQUESTIONSTESTS.ZLINKCHAPTER")
                    .AppendLine("INNER JOIN ZQUESTIONS ON ZQUESTIONS.ZQUESTIONID=ZQUESTIONSTESTS.ZQUESTIONID")
                    .AppendLine("INNER JOIN ZQUESTIONSAIRS ON ZQUESTIONS.ZQUESTIONID=ZQUESTIONSAIRS.ZQUESTIONID")
                    .AppendLine("INNER JOIN (SELECT ZQUESTIONID FROM ZQUESTIONSAIRS")
                    .AppendLine("WHERE ZAIRCRAFTID IN (" + string.Join(",", ids.Select(id => id.ToString()).ToArray().Distinct()) + ") AND ZANSWERTEXT <> '' ")
                    .AppendLine("GROUP BY ZQUESTIONID, Length(ZANSWERTEXT) HAVING COUNT(*)=" + firstAircraft.QuestionCount + ") AS qryAirs")
                    .AppendLine("ON ZQUESTIONS.ZQUESTIONID=qryAirs.ZQUESTIONID")
                    .AppendLine(string.Format("WHERE ZQUESTIONSTESTS.ZTESTID={0} AND ZAIRCRAFTID={1}", session.Test.Id, firstAircraft.Id))
                    ;
            }
            // Получение остальных вопросов
            else
            {
                // Implicit joins over the four tables restrict rows to the session's aircraft and
                // test. Like the group branch, this leaves the statement inside a WHERE clause, so
                // every filter below can start with AND.
                query
                    .AppendLine("SELECT ZQUESTIONSTESTS.ZQUESTIONID AS Id, ZQUESTIONSTESTS.ZLINKCHAPTER")
                    .AppendLine("FROM ZCHAPTERS, ZQUESTIONS, ZQUESTIONSAIRS, ZQUESTIONSTESTS")
                    .AppendLine("WHERE ZQUESTIONS.ZQUESTIONID=ZQUESTIONSAIRS.ZQUESTIONID")
                    .AppendLine("AND ZQUESTIONS.ZQUESTIONID=ZQUESTIONSTESTS.ZQUESTIONID")
                    .AppendLine("AND ZCHAPTERS.ZCHAPTERID=ZQUESTIONSTESTS.ZLINKCHAPTER")
                    .AppendLine(string.Format("AND (ZQUESTIONSAIRS.ZAIRCRAFTID={0})", session.Aircraft.Id))
                    .AppendLine(string.Format("AND (ZQUESTIONSTESTS.ZTESTID={0})", session.Test.Id))
                ;
            }

            // Удаление из результата вопросов с переменными, для которых значения не заданы.
            foreach(string variable in variableRepository.GetEmptyVariablesForAircraftId(session.Aircraft.Id))
            {
                // Each variable reported as empty for the session's aircraft excludes any question
                // whose answer or question text contains that variable's text as a substring.
                query.AppendLine("AND NOT ((ZQUESTIONSAIRS.ZANSWERTEXT LIKE '%" + variable + "%' ) OR (ZQUESTIONS.ZQUESTIONTEXT LIKE '%" + variable + "%' ))");
            }

            // Выполнение поиска
            if ( !string.IsNullOrWhiteSpace(session.SearchText))
            {
                // The search text matches by substring against either the answer text or the
                // question text.
                query.AppendLine("AND ((ZQUESTIONSAIRS.ZANSWERTEXT LIKE '%" + session.SearchText.ToSqliteSafe() + "%' ) OR (ZQUESTIONS.ZQUESTIONTEXT LIKE '%" + session.SearchText.ToSqliteSafe() + "%' ))");
            }

            // Выбранные главы
            string querySelectedChapterIds = string.Join(",", session.SelectedChapters.Select(x => x.Id).ToArray().Distinct());
            // Chapter ids are deduplicated, and this filter is added on every call, so the
            // session's selected chapters always bound the result.
            query.AppendLine("AND ZQUESTIONSTESTS.ZLINKCHAPTER IN (" + querySelectedChapterIds + ")");

            // Флаг "Помеченных" вопросов
            if ( session.FlaggedOnly )
            {
                // When FlaggedOnly is set, the flagged ids come from the flag repository and are
                // inlined into an IN list rather than joined in SQL.
                IEnumerable<int> flaggedQuestionIds = flagQuestionRepository.GetFlaggedQuestionsIdList();
                string queryFlagged = string.Join(",", flaggedQuestionIds.Select(id => id.ToString()).Distinct().ToArray());
                query.AppendLine("AND ZQUESTIONS.ZQUESTIONID IN (" + queryFlagged + ")");
            }

            // Вопросы в рамках выбранной сложности
            IEnumerable<int> validQuestionIds = questionComplexityRepository.GetQuestionsIdListForSelectedComplexity(session);
            // The complexity repository decides which ids are valid for the session, and this IN
            // filter is appended on every call.
            string queryValidIds = string.Join(",", validQuestionIds.Select(id => id.ToString()).Distinct().ToArray());
            query.AppendLine("AND ZQUESTIONS.ZQUESTIONID IN (" + queryValidIds + ")");

            // На демо-версии только каждый двадцатый вопрос
            if(!TinyIoCContainer.Current.Resolve<IUnlockService>().IsCurrentGroupUnlocked)
                query.AppendLine("AND ZQUESTIONS.ZQUESTIONID % 20 = 0");

            // Сортировка вопросов
            // По порядку глав и порядку вопросов
            if (session.QuestionOrderVariant == QuestionOrderVariant.BySubject)
            {
                // BySubject orders by ZSORTBY of the question-test link. Every other variant falls
                // to RANDOM(), giving a new shuffle on each call.
                query.AppendLine("ORDER BY ZQUESTIONSTESTS.ZSORTBY");
            }
            // Случайный порядок
            else
            {
                query.AppendLine(" ORDER BY RANDOM()");
            }

            // The whole statement runs once here. When the current group is not unlocked, only ids
            // divisible by 20 survive, so 40 is kept but 41 is not.
            return persistence.RunQuery<Question>(query.ToString());
        }

        public string GetQuestionTextById(int questionId)
        {
            // A missing question yields an empty string instead of null.
            return persistence.GetScalar<string>($"SELECT ZQUESTIONTEXT FROM ZQUESTIONS WHERE ZQUESTIONID={questionId}") ?? string.Empty;
        }

        public IEnumerable<Question> GetQuestionListForSavedSession(long sessionId)
        {
            // Saved ids are read from the USER context in ORDINAL order, which the sort below
            // depends on.
            List<int> ids = persistence.Context["USER"]
                .RunQuery("SELECT QUESTIONID FROM QUESTION WHERE SESSIONID=? ORDER BY ORDINAL ASC", sessionId)
                .Select(q => Convert.ToInt32(q["QUESTIONID"])).ToList();

            IEnumerable<Question> questions = GetQuestionList(ids.ToArray());

            // GetQuestionList does not keep the saved order, so each question is sorted by the
            // position of its id in the saved list. For saved ids 42, 7, 19 the result is 42, 7,
            // 19, and ids no longer present in ZQUESTIONS drop out.
            return questions.OrderBy(q => ids.IndexOf(q.Id));
        }

        public void SaveUserSelectedQuestions(int[] questionIds, long sessionId)
        {
            // Existing rows for the session are deleted first, so the stored selection is replaced
            // rather than merged.
            RemoveAllForSession(sessionId);

            List<string> queries = new List<string>();

            // Ordinals start at 0 and follow the array order; GetQuestionListForSavedSession sorts
            // by them to restore the sequence.
            int ordinal = 0;
            foreach (int questionId in questionIds)
            {
                queries.Add(string.Format("INSERT OR REPLACE INTO QUESTION (SESSIONID, QUESTIONID, ORDINAL) VALUES ({0},{1},{2})",
                                          sessionId, questionId, ordinal++));
            }

            // All inserts are sent to the USER context in a single RunBatch call.
            persistence.Context["USER"].RunBatch(queries);
        }

        private void RemoveAllForSession(long sessionId)
        {
            persistence.Context["USER"].ExecuteNonQuery("DELETE FROM QUESTION WHERE SESSIONID=?", sessionId);
        }
    }
}
