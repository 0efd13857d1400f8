/*
 * Stores sessions as rows in the SESSION table of the "USER" database context, with each session's
 * selected chapters and questions written through the chapter and question repositories. Rows are
 * split by their SYNCHRONIZED flag into a local list and a cloud-cached list, and ID 0 is kept for
 * a default session that SetupDefault creates when missing and that LoadDefault and SaveDefault
 * read and write. Loading, copying, renaming and deleting check the local table first and go to
 * ISessionCloudService when a row is missing or marked synchronized. Failures are passed back as
 * Result values, and Current holds the session in use.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading.Tasks;
using System.Linq;

using CommonLibrary.Exceptions;
using CommonLibrary.Extensions;

using DrareVia.Core.Contracts.Persistence;
using DrareVia.Core.Contracts.Repositories;
using DrareVia.Core.Contracts.Services;
using DrareVia.Core.Models;
using DrareVia.Core.Utils;
using DrareVia.Core.ViewModels;

namespace DrareVia.Core.Services
{
    public class SessionService : ISessionService
    {
        //Private variables
        private IDSPersistence persistence;
        private ISessionCloudService sessionCloudService;
        private ITestRepository testRepository;
        private IGroupRepository groupRepository;
        private IAircraftRepository aircraftRepository;
        private IChapterRepository chapterRepository;
        private IQuestionRepository questionRepository;
        private IUserSettingsRepository userSettingsRepository;
        private ISettingsRepository settingsRepository;

        /// <summary>
        /// Id 0 marks the default session, and GetSessions filters it out with "ID &lt;&gt; 0", so
        /// it never shows in the local or cloud lists.
        /// </summary>
        public readonly int DefaultSessionId = 0;
        public readonly string DefaultSessionName = "DEFAULT";

        //Public properties
        public Session Current { get; private set; }

        public SessionService(IDSPersistence persistence, ISessionCloudService sessionCloudService, ITestRepository testRepository, IGroupRepository groupRepository, IAircraftRepository aircraftRepository, IChapterRepository chapterRepository, IQuestionRepository questionRepository, IUserSettingsRepository userSettingsRepository, ISettingsRepository settingsRepository)
        {
            this.persistence = persistence;
            this.sessionCloudService = sessionCloudService;
            this.testRepository = testRepository;
            this.groupRepository = groupRepository;
            this.aircraftRepository = aircraftRepository;
            this.chapterRepository = chapterRepository;
            this.questionRepository = questionRepository;
            this.userSettingsRepository = userSettingsRepository;
            this.settingsRepository = settingsRepository;
        }

        /// <summary>
        /// Keeps the given object itself as Current and changes its Position in place: the default
        /// session starts at 0, and any other session's stored position drops by one (stored 5
        /// becomes 4). Calling this twice on the same object lowers it twice.
        /// </summary>
        public void SetCurrent(Session session)
        {
            Current = session;
            if(session.IsDefault)
            {
                Current.Position = 0;
            }
            else
            {
                Current.Position = Current.Position - 1;
            }
        }

        /// <summary>
        /// Inserts the default row only when no row with ID 0 exists, so an existing default and
        /// its user edits survive restarts. Group and aircraft both come from the default test's
        /// GroupId, and Delay is 2 seconds.
        /// </summary>
        public void SetupDefault()
        {
            if (Exists(DefaultSessionId) == false)
            {
                var session = new Session
                {
                    Id = DefaultSessionId,
                    Name = DefaultSessionName,
                    Test = testRepository.GetDefaultTest(),
                    Group = groupRepository.GetGroupById(testRepository.GetDefaultTest().GroupId),
                    Aircraft = aircraftRepository.GetDefaultAircraft(testRepository.GetDefaultTest().GroupId),
                    Easy = true,
                    Hard = true,
                    Neutral = true,
                    Delay = new TimeSpan(0, 0, 2),
                    RotationDirection = RotationDirection.CounterClockwise
                };

                SaveSession(session, DefaultSessionId);
            }
        }

        /// <summary>
        /// Expects the default row to exist, usually after SetupDefault; otherwise LoadSession
        /// returns null and setting Position throws. Position is reset to 0 on every load.
        /// </summary>
        public Session LoadDefault()
        {
            Current = LoadSession(DefaultSessionId);

            Current.Position = 0;

            return Current;
        }

        /// <summary>
        /// INSERT OR REPLACE overwrites the existing ID 0 row, and SaveSession sets Current.Id to
        /// 0.
        /// </summary>
        public void SaveDefault()
        {
            SaveSession(Current, DefaultSessionId);
        }

        /// <summary>
        /// Every call takes a fresh id from persistence, so saving the same object twice makes two
        /// rows; session.Id is overwritten and the new id is returned.
        /// </summary>
        public async Task<long> SaveAsync(Session session)
        {
            return await Task.Run(() =>
            {
                var uid = persistence.GetUniqueId();
                SaveSession(session, uid);

                return uid;
            });
        }

        public async Task<IEnumerable<SessionViewModel>> GetLocalListAsync()
        {
            //Task.Run offers us to run method  asynchronously
            return await Task.Run(() =>
            {
                return GetLocalSessionsList();
            });
        }

        /// <summary>
        /// Only a failed cloud call falls back to synchronized rows cached in the local table; if
        /// none are cached, the original failure is returned, and a success is returned unchanged.
        /// </summary>
        public async Task<Result<IEnumerable<SessionViewModel>>> GetCloudListAsync()
        {
            var cloudResult = await sessionCloudService.GetListAsync();

            if(cloudResult.IsFailure)
            {
                var sessions = GetCloudSessionsList();
                if (sessions != null && sessions.Count() > 0) // if there are sessions saved that were cached on device while the users was online
                {
                    return Result.Ok<IEnumerable<SessionViewModel>>(sessions);
                }
            }

            return cloudResult;
        }

        public async Task<Result<Session>> LoadAsync(long sessionId)
        {
            return await GetSessionAsync(sessionId);
        }

        /// <summary>
        /// The loaded session may come from the local table or from the cloud. Questions are read
        /// by the old session.Id before SaveSession gives the copy its new id. After that, the same
        /// questions and the chapters loaded with the record are written under the new id.
        /// </summary>
        public async Task<Result<long>> CopyToCloudAsync(long sessionId)
        {
            var newSessionId = persistence.GetUniqueId();
            var sessionResult = await GetSessionAsync(sessionId);

            if (sessionResult.IsFailure)
            {
                return Result.Fail<long>(sessionResult.Error);
            }

            var session = sessionResult.Value;
            {
                session.Synchronized = true;
                session.Questions = questionRepository.GetQuestionListForSavedSession(session.Id);

                SaveSession(session, newSessionId);
            }

            // The upload is given only the new id, and if it fails the local copy is removed so no
            // half-copied synchronized row stays behind.
            var result = await sessionCloudService.UploadSessionAsync(newSessionId);

            if (result.IsFailure)
            {
                RemoveSession(newSessionId);

                return Result.Fail<long>(result.Error);
            }

            return Result.Ok<long>(newSessionId);
        }

        /// <summary>
        /// Same copy as CopyToCloudAsync but with Synchronized cleared so it appears in the local
        /// list, and no cloud call is made.
        /// </summary>
        public async Task<Result<long>> CopyToLocalAsync(long sessionId)
        {
            return (await GetSessionAsync(sessionId)).OnSuccess(session =>
            {
                session.Synchronized = false;
                session.Questions = questionRepository.GetQuestionListForSavedSession(session.Id);

                var newSessionId = persistence.GetUniqueId();

                SaveSession(session, newSessionId);

                return Result.Ok(newSessionId);
            });
        }

        /// <summary>
        /// A null name throws at Trim. For cloud sessions the remote rename runs first and the
        /// local row is updated only if it succeeds; an id with no local row also takes this path
        /// because IsCloudSession returns true for it.
        /// </summary>
        public async Task<Result> RenameAsync(long sessionId, string name)
        {
            return await Task.Run(async () =>
            {
                name = name.Trim();
                if (IsCloudSession(sessionId))
                {
                    var result = await sessionCloudService.RenameAsync(sessionId, name);
                    return result.OnSuccess(() => RenameLocal(sessionId, name));
                }
                else
                {
                    RenameLocal(sessionId, name);
                    return Result.Ok();
                }
            });
        }

        /// <summary>
        /// A failed remote delete returns early and keeps the local rows; otherwise the session and
        /// its QUESTION and CHAPTER rows are removed locally.
        /// </summary>
        public async Task<Result> DeleteAsync(long sessionId)
        {
            return await Task.Run(async () =>
            {
                if (IsCloudSession(sessionId))
                {
                    var result = await sessionCloudService.DeleteAsync(sessionId);

                    if(result.IsFailure)
                    {
                        return result;
                    }
                }

                RemoveSession(sessionId);

                return Result.Ok();
            });
        }

        /// <summary>
        /// An id with no local row counts as a cloud session, so unknown ids are sent to the cloud
        /// service.
        /// </summary>
        public bool IsCloudSession(long sessionId)
        {
            var session = LoadSession(sessionId);

            return session == null || session.Synchronized;
        }

        /// <summary>
        /// The default -1 means "generate an id", so passing 0 writes the default row. The INSERT
        /// lists no columns, so the values must follow the SESSION table's column order. Group,
        /// Test, Aircraft and Name must be non-null. Booleans are written as 0/1, enums as ints,
        /// and Delay as whole seconds (2.7 s is stored as 2).
        /// </summary>
        private void SaveSession(Session session, long prefferedId = -1)
        {
            session.Id = prefferedId != -1 ? prefferedId : persistence.GetUniqueId();
            //insert(replace) new session record in session table, current screen selected settings
            var sql = new StringBuilder()
                .AppendLine("INSERT OR REPLACE INTO SESSION VALUES")
                .AppendLine($"({session.Id}, {session.Group.Id}, {session.Test.Id}, {session.Aircraft.Id}, '{session.Name.ToSqliteSafe()}',")
                .AppendLine($"{(session.Easy == false ? 0 : 1)}, {(session.Hard == false ? 0 : 1)}, {(session.Neutral == false ? 0 : 1)}, {(session.FlaggedOnly == false ? 0 : 1)},")
                .AppendLine($"{(int)session.AskQuestionVariant}, {(int)session.ShowAnswerVariant}, {(int)session.QuestionOrderVariant}, {(int)session.AnswerRenderVariant},")
                .AppendLine($"{(int)session.Delay.TotalSeconds}, {session.Position}, '{session.SearchText.ToSqliteSafe()}', '{session.Timestamp.ToString("yyyy-MM-dd HH:mm:ss")}', {(session.Synchronized == false ? 0 : 1)}, {(int)session.RotationDirection})")
                .ToString();

            persistence.Context["USER"].ExecuteNonQuery(sql);

            // Chapters are written only when at least one is selected; an empty or null set writes
            // nothing.
            if (session?.SelectedChapters?.Count > 0)
            {
                var selectedChapterIds = session.SelectedChapters.Select(c => c.Id).ToArray();

                chapterRepository.SaveUserSelectedChapters(selectedChapterIds, session.Id);
            }

            // Questions is an IEnumerable, hence Count(); it is filled only by the copy methods,
            // because GetSessionFromRecord does not load it.
            if (session?.Questions?.Count() > 0)
            {
                var selectedQuestionIds = session.Questions.Select(q => q.Id).ToArray();

                questionRepository.SaveUserSelectedQuestions(selectedQuestionIds, session.Id);
            }
        }

        private bool Exists(long sessionId)
        {
            var sql = string.Format("SELECT ID FROM SESSION WHERE ID={0}", sessionId);

            return persistence.Context["USER"].RunQuery(sql).Count > 0;
        }

        /// <summary>
        /// Returns null when no row has the id.
        /// </summary>
        private Session LoadSession(long sessionId)
        {
            var sql = string.Format("SELECT * FROM SESSION WHERE ID={0}", sessionId);

            var record = persistence.Context["USER"].RunQuery(sql).FirstOrDefault();

            if (record == null)
            {
                return null;
            }
            else
            {
                return GetSessionFromRecord(record);
            }
        }

        /// <summary>
        /// Referenced test, group, aircraft and chapters are fetched by id through the
        /// repositories, and DELAY is turned back from seconds into a TimeSpan. Questions are left
        /// unset here.
        /// </summary>
        private Session GetSessionFromRecord(SQLite.DSGenericRecord record)
        {
            return new Session
            {
                Id = Convert.ToInt64(record["ID"]),
                Name = Convert.ToString(record["NAME"]),

                Test = testRepository.GetTestById(Convert.ToInt32(record["TESTID"])),
                Group = groupRepository.GetGroupById(Convert.ToInt32(record["GROUPID"])),
                Aircraft = aircraftRepository.GetAircraftById(Convert.ToInt32(record["AIRCRAFTID"])),

                Easy = Convert.ToBoolean(record["EASY"]),
                Hard = Convert.ToBoolean(record["HARD"]),
                Neutral = Convert.ToBoolean(record["NEUTRAL"]),
                FlaggedOnly = Convert.ToBoolean(record["FLAGGEDONLY"]),

                AskQuestionVariant = (AskQuestionVariant)Convert.ToInt32(record["ASKQUESTIONVARIANT"]),
                ShowAnswerVariant = (ShowAnswerVariant)Convert.ToInt32(record["SHOWANSWERVARIANT"]),
                QuestionOrderVariant = (QuestionOrderVariant)Convert.ToInt32(record["QUESTIONORDERVARIANT"]),
                AnswerRenderVariant = (AnswerRenderVariant)Convert.ToInt32(record["ANSWERRENDERVARIANT"]),
                SelectedChapters = chapterRepository.GetUserSelectedChapters(Convert.ToInt64(record["ID"])).ToHashSet(),

                Delay = new TimeSpan(0, 0, Convert.ToInt32(record["DELAY"])),
                Position = Convert.ToInt32(record["POSITION"]),
                SearchText = Convert.ToString(record["SEARCHTEXT"]),

                Timestamp = Convert.ToDateTime(record["TIMESTAMP"]),
                Synchronized = Convert.ToBoolean(record["SYNCHRONIZED"]),
                RotationDirection = (RotationDirection)Convert.ToInt32(record["ROTATIONDIRECTION"]),
            };
        }

        private IEnumerable<SessionViewModel> GetLocalSessionsList() => GetSessionsList(false);

        private IEnumerable<SessionViewModel> GetCloudSessionsList() => GetSessionsList(true);

        /// <summary>
        /// The label puts the timestamp first, in invariant culture (month abbreviation, day, year
        /// and 12-hour time with AM/PM), then the name. The newest-first order from GetSessions is
        /// kept.
        /// </summary>
        private IEnumerable<SessionViewModel> GetSessionsList(bool synchronized)
        {
            var sessionList = new List<SessionViewModel>();

            foreach (var session in GetSessions(synchronized: synchronized))
            {
                var item = new SessionViewModel
                {
                    Id = session.Id,
                    Name = session.Name,
                    Label = $"{session.Timestamp.ToString("MMM dd yyyy hh:mm:ss tt", CultureInfo.InvariantCulture)}        {session.Name}",
                    Synchronized = session.Synchronized,
                    GroupId = session.Group.Id,
                    GroupName = session.Group.Name,
                };

                sessionList.Add(item);
            }

            return sessionList.ToArray();
        }

        /// <summary>
        /// Filters by the SYNCHRONIZED flag, skips the default row, and sorts by Timestamp, newest
        /// first.
        /// </summary>
        private IEnumerable<Session> GetSessions(string dbContext = "USER", bool synchronized = false)
        {
            var sql = string.Format("SELECT * FROM SESSION WHERE ID <> 0 AND SYNCHRONIZED={0}", synchronized == false ? 0 : 1);

            var sessions = new List<Session>();

            foreach (var item in persistence.Context["USER"].RunQuery(sql))
            {
                sessions.Add(GetSessionFromRecord(item));
            }

            return sessions.OrderByDescending(s => s.Timestamp);
        }

        /// <summary>
        /// Deletes the session row and the question and chapter rows keyed by the same SESSIONID,
        /// all in the "USER" context.
        /// </summary>
        private void RemoveSession(long id)
        {
            var sql = string.Format("DELETE FROM SESSION WHERE ID={0}", id);

            persistence.Context["USER"].ExecuteNonQuery(sql);

            //when removing session remove also related questions
            persistence.Context["USER"].ExecuteNonQuery($"DELETE FROM QUESTION WHERE SESSIONID={id}");

            //remove chapters related to session
            persistence.Context["USER"].ExecuteNonQuery($"DELETE FROM CHAPTER WHERE SESSIONID={id}");
        }

        /// <summary>
        /// Does nothing when the row is missing or the name is unchanged. Otherwise the whole row
        /// is rewritten and the chapters loaded with it are saved again.
        /// </summary>
        private void RenameLocal(long sessionId, string name)
        {
            var session = LoadSession(sessionId);

            if (session != null
                && session.Name != name)
            {
                session.Name = name;
                SaveSession(session, sessionId);
            }
        }

        /// <summary>
        /// Uses the local row when present. Otherwise it fetches from the cloud, and the OnSuccess
        /// callback assigns the fetched session to the local variable returned below.
        /// </summary>
        private async Task<Result<Session>> GetSessionAsync(long sessionId)
        {
            return await Task.Run(async () =>
            {
                var session = LoadSession(sessionId);

                if (session == null)
                {
                    var cloudResult = (await GetSessionFromCloudAsync(sessionId)).OnSuccess(s => session = s);

                    if (cloudResult.IsFailure)
                    {
                        return cloudResult;
                    }
                }

                return Result.Ok(session);
            });
        }

        /// <summary>
        /// After GetAllSessionsAsync the local table is read again, so this relies on that call
        /// writing the fetched sessions into it. If the row is still missing, the result is a
        /// CLOUD_SESSION_IS_NOT_AVAILABLE failure.
        /// </summary>
        private async Task<Result<Session>> GetSessionFromCloudAsync(long sessionId)
        {
            return (await sessionCloudService.GetAllSessionsAsync()).OnSuccess(() =>
            {
                var session = LoadSession(sessionId);

                if (session == null)
                {
                    return Result.Fail<Session>(Ralrevia.RalreviaHelper.TextConstants.CLOUD_SESSION_IS_NOT_AVAILABLE);
                }

                return Result.Ok(session);
            });
        }
    }
}
