/*
 * Uploads a trimmed copy of the user database to the cloud as the user's settings.
 * SendSettingsAsync checks the API preconditions and then calls SendSettingDb. SendSettingDb
 * copies the user database into the temporary folder and opens it under the "SETTING" context. It
 * drops every table not on the keep list, removes all sessions except ID 0 together with their
 * chapter and question rows, compacts the file, compresses it and posts it. Cleanup then deletes
 * both temporary files, whatever the outcome.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using CommonLibrary;
using CommonLibrary.Exceptions;
using CommonLibrary.Compression;
using CommonLibrary.FileSystem;
using CommonLibrary.Network;

using DrareVia.Core.Contracts.Persistence;
using DrareVia.Core.Contracts.Services;
using DrareVia.Core.Utils;

namespace DrareVia.Core.Services
{
    public class SettingCloudService : ISettingCloudService
    {
        #region private section
        private IDSPersistence persistence;
        private ApplicationData applicationData;
        private DataManager dataManager;
        private IApiCloudService apiCloudService;
        private Reachability reachability;

        private string SettingDbName => Path.Combine(applicationData.TemporaryRootFolder, "setting.db");
        private bool ExistsSettingDb => DSFile.Exists(SettingDbName);

        private string SettingDbZippedName => Path.Combine(applicationData.TemporaryRootFolder, "setting.gz");
        private bool ExistsSettingDbZipped => DSFile.Exists(SettingDbZippedName);

        private string SettingDbContext = "SETTING";
        /// <summary>
        /// Tables kept in the uploaded copy; table names read from the database are upper-cased
        /// before the check, so entries here must be upper case.
        /// </summary>
        private string[] settingTableNames = new string[] { "AIRCRAFT", "COMPLEXITY", "FLAG", "SESSION", "SETTING", "QUESTION", "CHAPTER", "VARIABLE" };

        //Constructor
        public SettingCloudService(IDSPersistence persistence, DataManager dataManager, ApplicationData applicationData, IApiCloudService apiCloudService, Reachability reachability)
        {
            if (persistence == null) throw new ArgumentException("persistence");
            if (dataManager == null) throw new ArgumentException("dataManager");
            if (applicationData == null) throw new ArgumentException("applicationData");
            if (apiCloudService == null) throw new ArgumentException("apiCloudService");
            if (reachability == null) throw new ArgumentException("reachability");

            this.persistence = persistence;
            this.applicationData = applicationData;
            this.dataManager = dataManager;
            this.apiCloudService = apiCloudService;
            this.reachability = reachability;
        }
        #endregion

        #region public
        /// <summary>
        /// OnBoth runs Cleanup whether the precondition check, the upload or neither fails.
        /// </summary>
        public async Task<Result> SendSettingsAsync()
        {
            return await Task.Run(() =>
                apiCloudService.CheckPreconditions()
                .OnSuccess(() => SendSettingDb())
                //always delete temporary db after sending
                .OnBoth(() => Cleanup()));
        }
        #endregion

        #region private
        /// <summary>
        /// Blocks on the upload. A status other than 200 OK becomes a failure whose error is the
        /// response body, and OK becomes Ok("OK").
        /// </summary>
        private Result SendSettingDb()
        {
            return Task.Run(async () =>
            {
                Compression.ZipFile(CreateDbForSetting(), SettingDbZippedName); //temporary file to be deleted
                return await apiCloudService.CallApiAsync(SettingDbZippedName, CloudAction.SaveSettings,
                    response => response.StatusCode != System.Net.HttpStatusCode.OK
                        ? Result.Fail<string>(Task.Run(async () => await response?.Content?.ReadAsStringAsync()).Result)
                        : Result.Ok("OK"));
            }).Result;
        }

        private string CreateDbForSetting()
        {
            // Overwrites any earlier copy; all later edits happen on the copy, leaving the user
            // database untouched.
            DSFile.Copy(dataManager.UserDbName, SettingDbName, SafeStorageFolder.Saved, true);

            persistence.SetDB(SettingDbName, SettingDbContext);

            // sqlite_sequence is skipped because SQLite maintains it internally for AUTOINCREMENT
            // tables.
            var sql = "SELECT tbl_name FROM sqlite_master WHERE type='table' AND tbl_name<>'sqlite_sequence'";

            foreach (var item in persistence.Context[SettingDbContext].RunQuery(sql))
            {
                var tableName = item["tbl_name"].ToString().ToUpperInvariant();

                if (settingTableNames.Contains(tableName) == false)
                {
                    persistence.Context[SettingDbContext].ExecuteNonQuery($"DROP TABLE {tableName}");
                }
            }

            // Only the default session (ID 0) and its chapter and question rows remain in the
            // upload.
            persistence.Context[SettingDbContext].ExecuteNonQuery("DELETE FROM SESSION WHERE ID<>0");
            persistence.Context[SettingDbContext].ExecuteNonQuery("DELETE FROM CHAPTER WHERE SESSIONID<>0");
            persistence.Context[SettingDbContext].ExecuteNonQuery("DELETE FROM QUESTION WHERE SESSIONID<>0");

            // VACUUM rebuilds the file without the dropped tables and deleted rows, so the
            // compressed upload is smaller.
            persistence.Context[SettingDbContext].ExecuteNonQuery("VACUUM");

            return SettingDbName;
        }

        /// <summary>
        /// Each file is checked before deleting because a failure can stop the send before either
        /// file is created.
        /// </summary>
        private void Cleanup()
        {
            if (ExistsSettingDb)
            {
                DSFile.Delete(SettingDbName);
            }

            if (ExistsSettingDbZipped)
            {
                DSFile.Delete(SettingDbZippedName);
            }

        }
        #endregion
    }
}
