/*
 * Collects diagnostic reports in the USER store's TELEMETRY table and uploads them in bulk. Track
 * stores a named report, and the exception overload first formats the exception and environment
 * details as HTML. SendAsync copies the user database to a temporary file, strips the copy down to
 * its TELEMETRY table, gzips it and posts it through the API service. It then deletes only the
 * rows that the copy contained. The temporary database and archive are removed after every upload
 * attempt.
 */
using CommonLibrary;
using CommonLibrary.Compression;
using CommonLibrary.Exceptions;
using CommonLibrary.Extensions;
using CommonLibrary.FileSystem;
using CommonLibrary.Network;
using DrareVia.Core.Contracts.Persistence;
using DrareVia.Core.Contracts.Services;
using DrareVia.Core.Utils;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace DrareVia.Core.Services
{
    public class TelemetryService : ITelemetryService
    {
        private IDSPersistence persistence;
        private ApplicationData applicationData;
        private DataManager dataManager;
        private IApiCloudService apiCloudService;
        private Reachability reachability;

        private string TelemetryDbName
        {
            get { return Path.Combine(applicationData.TemporaryRootFolder, "telemetry.db"); }
        }

        private bool ExistsTelemetryDb
        {
            get { return DSFile.Exists(TelemetryDbName); }
        }

        private string TelemetryDbZippedName
        {
            get { return Path.Combine(applicationData.TemporaryRootFolder, "telemetry.gz"); }
        }

        private bool ExistsTelemetryDbZipped
        {
            get { return DSFile.Exists(TelemetryDbZippedName); }
        }

        /// <summary>
        /// The persistence context name under which the temporary copy is opened.
        /// </summary>
        private string TelemetryDbContext = "TELEMETRY";

        public TelemetryService(IDSPersistence persistence, DataManager dataManager, ApplicationData applicationData,
            IApiCloudService apiCloudService, Reachability reachability)
        {
            if (persistence == null)            
                throw new ArgumentException("persistence");
            
            if (dataManager == null)            
                throw new ArgumentException("dataManager");
            
            if (applicationData == null)            
                throw new ArgumentException("applicationData");
            
            if (apiCloudService == null)            
                throw new ArgumentException("apiCloudService");
            
            if (reachability == null)
                throw new ArgumentException("reachability");

            this.persistence = persistence;
            this.applicationData = applicationData;
            this.dataManager = dataManager;
            this.apiCloudService = apiCloudService;
            this.reachability = reachability;
        }

        public bool HasRecords
        {
            get { return persistence.Context["USER"].GetScalar<int>("SELECT count(*) FROM TELEMETRY") > 0; }
        }

        /// <summary>
        /// A null exception is ignored. Otherwise the stack trace's line breaks are turned into
        /// HTML and the report is stored under the name EXCEPTION.
        /// </summary>
        public void Track(Exception exception)
        {
            if (exception == null)
                return;

            string content = new StringBuilder()
                .Append("<p><b>Exception:</b><br/>" + exception.ToString().ToHtmlNewLine() + "</p>")
                .Append("<p><b>Version:</b> " + applicationData.ApplicationVersion + "</p>")
                .Append("<p><b>Name:</b> " + applicationData.ApplicationName + "</p>")
                .Append(string.Format("<p><b>OS Version:</b> {0}</p>", Environment.OSVersion))
                .Append(string.Format("<p><b>Enviroment Version:</b> {0}</p>", Environment.Version))
                .ToString();

            Track("EXCEPTION", content);
        }

        public void Track(string name, string content)
        {
            // Values are passed as parameters, and the date is stored in UTC.
            persistence.Context["USER"].ExecuteNonQuery(
                "INSERT INTO TELEMETRY (NAME,CONTENT, DATE) VALUES(?,?,?)", 
                new object[] { name, content, DateTime.UtcNow });
        }

        public async Task<Result> SendAsync()
        {
            // Does nothing and returns success when the table is empty or the host cannot be
            // reached.
            if (HasRecords && reachability.IsHostReachable("http://www.studyprep.example/"))
            {
                // The last report that the copy below holds; reports tracked later are kept.
                var lastSent = persistence.Context["USER"].GetScalar<long>("SELECT MAX(rowid) FROM TELEMETRY");
                 Compression.ZipFile(CreateDbForTelemetry(), TelemetryDbZippedName);
             
                var sendRes = await apiCloudService.CallApiAsync(TelemetryDbZippedName, 
                    CloudAction.Telemetry, 
                    (response) =>
                    {
                        // Any status other than 200 OK becomes a failed result that carries the
                        // response body as its message.
                        if (response.StatusCode != HttpStatusCode.OK)  
                            return Result.Fail<string>(Task.Run(async () => await response?.Content?.ReadAsStringAsync()).Result);

                        return Result.Ok("OK");
                    });

               // On failure all rows stay and are sent again on the next call, together with
               // anything tracked in the meantime.
               if (sendRes.IsSuccess)
                    persistence.Context["USER"].ExecuteNonQuery("DELETE FROM TELEMETRY WHERE rowid <= ?", lastSent); // if success we need to cleanup

                // Runs whether or not the upload succeeded.
                CleanUp();

                return sendRes;
            }

            return Result.Ok();          
        }

        private string CreateDbForTelemetry()
        {         
            // Overwrites any earlier copy, then registers it under the telemetry context so it can
            // be changed without touching the live user database.
            DSFile.Copy(dataManager.UserDbName, TelemetryDbName, SafeStorageFolder.TemporaryFolder, true);
            persistence.SetDB(TelemetryDbName, TelemetryDbContext);

            // sqlite_sequence is excluded because SQLite does not allow that internal table to be
            // dropped.
            var tableNames = persistence.Context[TelemetryDbContext].RunQuery(
                "SELECT tbl_name FROM sqlite_master WHERE type='table' AND tbl_name<>'sqlite_sequence'");

            foreach (var record in tableNames)
            {
                // Names are upper-cased before comparison, which still works for DROP because
                // SQLite identifiers are case-insensitive. Embedded double quotes are doubled so
                // the quoted identifier stays valid.
                string tableName = record["tbl_name"].ToString().ToUpperInvariant();

                if (tableName != "TELEMETRY")               
                    persistence.Context[TelemetryDbContext].ExecuteNonQuery("DROP TABLE \"" + tableName.Replace("\"", "\"\"") + "\"");
            }

            // Rebuilds the file so the space freed by the dropped tables is actually released
            // before zipping.
            persistence.Context[TelemetryDbContext].ExecuteNonQuery("VACUUM"); // save space

            return TelemetryDbName;
        }

        private void CleanUp()
        {
            if (ExistsTelemetryDb)           
                DSFile.Delete(TelemetryDbName);
           
             if (ExistsTelemetryDbZipped)            
                DSFile.Delete(TelemetryDbZippedName);            
        }
    }
}
