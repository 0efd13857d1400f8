/*
 * Manages sessions held by a remote service: rename, delete and list are single API calls, and
 * there are two file-based flows. A full sync zips the user database, uploads it, receives a
 * merged database, unzips and validates it, then copies it over the local one. A session upload
 * copies the user database, cuts it down to one session's rows, compacts, zips and uploads it.
 * Both flows share the fixed temporary file paths under TemporaryRootFolder, and Cleanup deletes
 * them afterwards. Public methods run on the thread pool, while private wrappers block on async
 * API calls through Task.Run(...).Result.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommonLibrary.Compression;
using CommonLibrary.Exceptions;
using CommonLibrary.FileSystem;
using Newtonsoft.Json;
using DrareVia.Core.Contracts.Persistence;
using DrareVia.Core.Contracts.Services;
using DrareVia.Core.Ralrevia;
using DrareVia.Core.Persistence.Validation;
using DrareVia.Core.Utils;
using DrareVia.Core.ViewModels;
using SQLite;

namespace DrareVia.Core.Services
{
    // This class provides an abstract layer for accessing a remote cloud service.  
    public class SessionCloudService : ISessionCloudService
    {
        /// <summary>
        /// The constructor checks only this dependency for null; the other dependencies are stored
        /// as given.
        /// </summary>
        IApiCloudService apiCloudService;
        IDSPersistence persistence;
        DataManager dataManager;
        ApplicationData applicationData;
        UserDbValidator userDbValidator;
        /// <summary>
        /// These path properties are recomputed on every access, and the Exists properties check
        /// the disk at the moment they are read, so Ensure and Cleanup see the current file state.
        /// </summary>
        private string SyncDbName => Path.Combine(applicationData.TemporaryRootFolder, "sync.db");
        private bool ExistsSyncDb => DSFile.Exists(SyncDbName);
        private string SyncDbZippedName => Path.Combine(applicationData.TemporaryRootFolder, "sync.gz");
        private bool ExistsSyncDbZipped => DSFile.Exists(SyncDbZippedName);
        private string UserDbZippedName => Path.Combine(applicationData.TemporaryRootFolder, "user.gz");
        private bool ExistsUserDbZipped => DSFile.Exists(UserDbZippedName);
        private string UnzippedUserDbName => Path.Combine(applicationData.TemporaryRootFolder, "GridComCtu.ocx");
        private bool ExistsUnzippedUserDb => DSFile.Exists(UnzippedUserDbName);


        public object UserDbValidator { get; private set; }
        /// <summary>
        /// CreateDbForSession keeps only these tables and compares them against upper-cased names
        /// from sqlite_master.
        /// </summary>
        private string[] sessionTableNames = new string[] { "SESSION", "QUESTION", "CHAPTER", "SETTING" };
        /// <summary>
        /// Key under which persistence opens the trimmed copy, so it stays apart from the context
        /// for the live user database.
        /// </summary>
        private string SyncDbContext = "SYNC_TEMP";

        public SessionCloudService(IDSPersistence persistence, DataManager dataManager
            , ApplicationData applicationData, UserDbValidator userDbValidator, IApiCloudService apiCloudService)
        {
            if (apiCloudService == null) { throw new ArgumentException(nameof(apiCloudService)); }
            this.apiCloudService = apiCloudService;
            this.persistence = persistence;
            this.dataManager = dataManager;
            this.applicationData = applicationData;
            this.userDbValidator = userDbValidator;

        }


        /// <summary>
        /// Sends the form values sessionid and newname. A non-OK status becomes a failure whose
        /// error is the response body. OK becomes a success carrying "OK".
        /// </summary>
        public async Task<Result> RenameAsync(long sessionId, string name)
        {
            var data = new Dictionary<string, string>()
            {
                { "sessionid", sessionId.ToString() },
                { "newname", name },
            };
            return await apiCloudService.CallApiAsync(CloudAction.Rename,
                response =>
                {
                    // Process response
                    if (response.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        // The callback is synchronous, so the body is read by blocking on a
                        // Task.Run instead of awaiting it.
                        return Result.Fail<string>(Task.Run(async () => await response?.Content?.ReadAsStringAsync()).Result);
                    }
                    return Result.Ok("OK");
                },
                data);
        }

        /// <summary>
        /// Works the same way as RenameAsync, but sends only sessionid with the Delete action.
        /// </summary>
        public async Task<Result> DeleteAsync(long sessionId)
        {
            var data = new Dictionary<string, string>()
            {
                { "sessionid", sessionId.ToString() },
            };
            return await apiCloudService.CallApiAsync(CloudAction.Delete,
                response =>
                {
                    // Process response
                    if (response.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        return Result.Fail<string>(Task.Run(async () => await response?.Content?.ReadAsStringAsync()).Result);
                    }
                    return Result.Ok("OK");
                },
                data);
        }


        /// <summary>
        /// The list call runs only if CheckPreconditions succeeds; otherwise that failure is
        /// returned unchanged.
        /// </summary>
        public async Task<Result<IEnumerable<SessionViewModel>>> GetListAsync()
        {
            return await Task.Run(()
                => apiCloudService.CheckPreconditions()
                    .OnSuccess(()
                        => GetSessionsList()));
        }

        // Sync - used for downloading cdev/user db from cloud
        public async Task<Result> GetAllSessionsAsync()
        {
            // OnBoth runs Cleanup after success or failure. Temporary files left by a step that
            // failed partway are therefore removed too.
            return await Task.Run(()
                => apiCloudService.CheckPreconditions()
                    .OnSuccess(()
                        // Upload user.db to server and get merged database
                        => GetAllSessionsFromCloud())
                    .OnBoth(()
                        => Cleanup()));
        }

        public async Task<Result> UploadSessionAsync(long sessionId)
        {
            return await Task.Run(()
                => apiCloudService.CheckPreconditions()
                    // Generate temporary database containing one session
                    .OnSuccess(()
                        => UploadSessionToCloud(sessionId))
                    // Cleanup temporary databases - whether success or failure
                    .OnBoth(()
                        => Cleanup()));
        }

        /// <summary>
        /// Each OnSuccess step runs only if the previous step succeeded. The chain goes user
        /// database → user.gz → server → sync.gz → unzipped file → validation → copy over the user
        /// database.
        /// </summary>
        private Result GetAllSessionsFromCloud()
        {
            return Compression.ZipFile(dataManager.UserDbName, UserDbZippedName)
                    .Ensure(() => ExistsUserDbZipped, RalreviaHelper.TextConstants.CLOUD_SYNC_ERROR)
                    // Obtain Merged Database from the Cloud
                    .OnSuccess(() => GetUserDbWithCloudSessions(UserDbZippedName))
                    // Unzip file
                    .OnSuccess(syncDbZippedName => Compression.UnzipFile(syncDbZippedName, UnzippedUserDbName))
                    // Validate Session Database
                    .OnSuccess(() => userDbValidator.ValidateDb(UnzippedUserDbName))
                    // Replace user.db with downloaded merged db
                    .OnSuccess(() =>
                    {
                        // This is reached only after validation succeeds, so a rejected download
                        // leaves the local user database unchanged.
                        DSFile.Copy(UnzippedUserDbName, dataManager.UserDbName, overwrite: true);
                    });

        }

        private Result UploadSessionToCloud(long sessionId)
        {
            // CreateDbForSession runs first, as the argument to ZipFile, so the trimmed database
            // exists before zipping starts.
            return Compression.ZipFile(CreateDbForSession(sessionId), SyncDbZippedName)
                    .Ensure(() => ExistsSyncDbZipped, RalreviaHelper.TextConstants.CLOUD_SYNC_ERROR)
                    // Upload as session sync
                    .OnSuccess(() => UploadSession(SyncDbZippedName));
        }

        /// <summary>
        /// Each of the four temporary files is deleted only if it exists. Calling this when some or
        /// none exist just skips the missing ones.
        /// </summary>
        private void Cleanup()
        {
            // Remove sync database
            if (ExistsSyncDb)
            {
                DSFile.Delete(SyncDbName);
            }

            // Remove zipped sync database
            if (ExistsSyncDbZipped)
            {
                DSFile.Delete(SyncDbZippedName);
            }

            //Cleanup After Session Sync 
            // Remove userDbZippedName   
            if (ExistsUserDbZipped)
            {
                DSFile.Delete(UserDbZippedName);
            }

            // Remove unzipped user database
            if (ExistsUnzippedUserDb)
            {
                DSFile.Delete(UnzippedUserDbName);
            }
        }


        /// <summary>
        /// Works on a copy, so the live user database is never modified here.
        /// </summary>
        private string CreateDbForSession(long sessionId)
        {
            // Copy the current session database to create the sync database.
            DSFile.Copy(dataManager.UserDbName, SyncDbName, overwrite: true);

            // Open sync database temporary context
            persistence.SetDB(SyncDbName, SyncDbContext);

            // Drop unnecessary tables
            foreach (var table in persistence.Context[SyncDbContext].RunQuery("SELECT tbl_name FROM sqlite_master WHERE type='table' AND tbl_name<>'sqlite_sequence'"))
            {
                // Upper-casing makes the keep-list check case-insensitive: a table named
                // "question" becomes "QUESTION" and is kept, while any name not in the list is
                // dropped.
                string tableName = table["tbl_name"].ToString().ToUpperInvariant();
                if (!sessionTableNames.Contains(tableName))
                {
                    // Embedded double quotes are doubled, following SQLite's rule for quoted
                    // identifiers.
                    persistence.Context[SyncDbContext].ExecuteNonQuery("DROP TABLE \"" + tableName.Replace("\"", "\"\"") + "\"");
                }
            }

            // Remove sessions except selected
            foreach (var tableName in sessionTableNames)
            {
                // SETTING has no per-session filter, so all of its rows are kept.
                if (tableName == "SETTING") continue;
                // SESSION is keyed by ID, and the child tables by SESSIONID. For sessionId 42, the
                // QUESTION query becomes "DELETE FROM QUESTION WHERE SESSIONID<>?" with 42 bound,
                // leaving only session 42's rows.
                var idName = tableName == "SESSION" ? "ID" : "SESSIONID";
                persistence.Context[SyncDbContext].ExecuteNonQuery($"DELETE FROM {tableName} WHERE {idName}<>?", sessionId);
            }

            // VACUUM rebuilds the file without the pages freed by the drops and deletes, so the
            // archive holds only the remaining data.
            persistence.Context[SyncDbContext].ExecuteNonQuery("VACUUM");
            return SyncDbName;
        }

        private Result<string> GetUserDbWithCloudSessions(string filePath)
        {
            // Blocks on the async call so it can take part in the synchronous Result chain of
            // GetAllSessionsFromCloud.
            return Task.Run(async () => await GetUserDbWithCloudSessionsAsync(filePath)).Result;
        }

        private async Task<Result<string>> GetUserDbWithCloudSessionsAsync(string filePath)
        {
            // Uploads the zipped user database with the Sync action. On OK, the response bytes are
            // written to SyncDbZippedName and that path is returned for unzipping.
            return await apiCloudService.CallApiAsync(filePath, CloudAction.Sync,
                response =>
                {
                    // Process response
                    if (response.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        return Result.Fail<string>(Task.Run(async () => await response?.Content?.ReadAsStringAsync()).Result);
                    }

                    // The whole body is loaded into memory before it is written to disk.
                    var data = Task.Run(async () => await response.Content.ReadAsByteArrayAsync()).Result;
                    DSFile.WriteAllBytes(SyncDbZippedName, data);
                    return Result.Ok<string>(SyncDbZippedName);
                });
        }

        private Result UploadSession(string filePath)
        {
            // Blocks in the same way as GetUserDbWithCloudSessions so it fits the chain in
            // UploadSessionToCloud.
            return Task.Run(async () => await UploadSessionAsync(filePath)).Result;
        }

        private async Task<Result> UploadSessionAsync(string filePath)
        {
            // Only the status code is checked. On OK, the response body is not read.
            return await apiCloudService.CallApiAsync(filePath, CloudAction.CopyToCloud,
                response =>
                {
                    // Process response
                    if (response.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        return Result.Fail<string>(Task.Run(async () => await response?.Content?.ReadAsStringAsync()).Result);
                    }
                    return Result.Ok("OK");
                });
        }

        private Result<IEnumerable<SessionViewModel>> GetSessionsList()
        {
            // Bridges the async list call into the synchronous OnSuccess chain of GetListAsync.
            return Task.Run(async () => await GetSessionsListAsync()).Result;
        }
        private async Task<Result<IEnumerable<SessionViewModel>>> GetSessionsListAsync()
        {
            // On OK, the result carries the raw body text. On any other status, it carries the
            // body text as the error.
            var result = await apiCloudService.CallApiAsync(CloudAction.List,
                response =>
                {
                    // Process response
                    if (response.StatusCode == System.Net.HttpStatusCode.OK)
                    {
                        return Result.Ok(Task.Run(async () => await response.Content.ReadAsStringAsync()).Result);
                    }
                    return Result.Fail<string>(Task.Run(async () => await response?.Content?.ReadAsStringAsync()).Result);
                });
            // The failure is rewrapped with the same error text so its type matches the method's
            // return type.
            if (result.IsFailure) { return Result.Fail<IEnumerable<SessionViewModel>>(result.Error); }

            // Parsing the JSON body into view models happens only after a successful response.
            return Result.Ok(SessionViewModel.FromJson(result.Value));

        }

    }
}
