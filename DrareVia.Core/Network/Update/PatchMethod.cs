/*
 * Applies a downloaded update database to the main database in place. Both files are opened as
 * named persistence contexts. CleanupDb first deletes rows from the main database, then UpdateDb
 * copies every row of each main-database table from the update database with INSERT OR REPLACE.
 * Progress goes to the task UI as a percentage for each pass. If either file is missing, the whole
 * call does nothing.
 */
using CommonLibrary;
using CommonLibrary.FileSystem;
using DrareVia.Core.Contracts.Persistence;
using System;
using System.Linq;

namespace DrareVia.Core.Network.Update
{
    public class PatchMethod : IDataUpdateMethod
    {
        /// <summary>
        /// Context names passed to SetDB and used to pick each database from persistence.Context;
        /// UpdateDatabaseState registers the update file under the same UPDATE name.
        /// </summary>
        private readonly string MainDbContext = "MAIN_UPDATE";
        private readonly string UpdateDbContext = "UPDATE";

        private ITaskUI updateTaskUI;
        private IDSPersistence persistence;

        public void UpdateDatabase(UpdateConfig config)
        {
            updateTaskUI = config.UpdateTaskUI;
            persistence = config.Persistence;

            if (DSFile.Exists(config.UpdateDbName) &&
                DSFile.Exists(config.MainDbName))
            {
                persistence.SetDB(config.UpdateDbName, UpdateDbContext);
                persistence.SetDB(config.MainDbName, MainDbContext);
                CleanupDb();
                UpdateDb();
            }
        }

        private void UpdateDb()
        {
            // Table names come from the main database, so each one must also exist in the update
            // database; a query that fails there throws out to UpdateDatabaseState, which fails
            // the step.
            var tableNamesList = GetTableNamesList();
            var currentStep = 1;
            var numberOfSteps = tableNamesList.Count;

            foreach (var item in tableNamesList)
            {
                var tableName = Convert.ToString(item["tbl_name"]);
                UpdateTable(tableName, currentStep++, numberOfSteps);
            }
        }

        private SQLite.DSGenericRecordList GetTableNamesList()
        {
            return persistence.Context[MainDbContext].RunQuery("SELECT tbl_name FROM sqlite_master WHERE type='table'");
        }

        private void UpdateTable(string tableName, int currentStep, int numberOfSteps)
        {
            tableName = tableName.ToUpperInvariant();
            if (tableName != "ZTBLDELETED")
            {
                var quotedTableName = QuoteIdentifier(tableName);
                var recordList = persistence.Context[UpdateDbContext].RunQuery($"SELECT * FROM {quotedTableName}");
                var status = 0.0f;
                // Each row adds an equal share, so 400 rows add 0.25 each and reach 100 on the
                // last; an empty table skips the loop, so the infinite share is never used.
                var recordUnitValue = (100.0f / recordList.Count);

                foreach (var record in recordList)
                {
                    var questionMarks = new System.Collections.Generic.List<string>();
                    var values = new System.Collections.Generic.List<object>();

                    for (int index = 0; index < record.Count; index++)
                    {
                        questionMarks.Add("?");
                        values.Add(record.ElementAt(index).Value);
                    }

                    // Values are bound by position, so the update table's columns must match the
                    // main table's in count and order; three columns give VALUES (?,?,?).
                    var sqlCommand = $"INSERT OR REPLACE INTO {quotedTableName} VALUES ({string.Join(",", questionMarks)})";
                    persistence.Context[MainDbContext].ExecuteNonQuery(sqlCommand, values.ToArray());
                    status += recordUnitValue;
                    updateTaskUI.SetStatus(TaskStatus.Working, $"Updating tables {currentStep} of {numberOfSteps} ...", (int)status);
                }
            }
        }

        private static string QuoteIdentifier(string identifier)
        {
            // Wraps the name in double quotes and doubles any inner quote, so a"b becomes "a""b".
            return $"\"{identifier.Replace("\"", "\"\"")}\"";
        }

        private void CleanupDb()
        {
            // Link rows for every question in the update are removed first, so the later copy
            // leaves only the update's links for those questions.
            CleanupQuestionsSubtables();

            var deletedIdsList = persistence.Context[UpdateDbContext].RunQuery("SELECT ZTABLENAME, ZDELID FROM ZTBLDELETED");
            var status = 0.0f;
            var recordUnitValue = (100.0f / deletedIdsList.Count);

            foreach (var deletedRecord in deletedIdsList)
            {
                var tableName = Convert.ToString(deletedRecord["ZTABLENAME"]).ToUpperInvariant();
                var recordId = Convert.ToInt32(deletedRecord["ZDELID"]);

                // Logged names lack the Z prefix, so questions becomes table ZQUESTIONS; the id is
                // an Int32, so it is embedded as digits.
                var sqlCommand = $"DELETE FROM \"Z{tableName.Replace("\"", "\"\"")}\" WHERE Z_PK={recordId}";

                persistence.Context[MainDbContext].ExecuteNonQuery(sqlCommand);

                status += recordUnitValue;
                updateTaskUI.SetStatus(TaskStatus.Working, "Cleanup ...", (int)status);
            }
        }

        private void CleanupQuestionsSubtables()
        {
            CleanupQuestionsSubtable("ZQUESTIONSAIRS");
            CleanupQuestionsSubtable("ZQUESTIONSTESTS");
        }

        private void CleanupQuestionsSubtable(string tableName)
        {
            var idsToDelete = persistence.Context[UpdateDbContext].RunQuery($"SELECT ZQUESTIONID FROM {tableName}")
                .Select(x => Convert.ToInt32(x["ZQUESTIONID"])).ToArray();

            // An empty id list is skipped, since it would otherwise produce an IN () clause with
            // nothing in it.
            if (idsToDelete != null && idsToDelete.Length > 0)
            {
                persistence.Context[MainDbContext].ExecuteNonQuery($"DELETE FROM {tableName} WHERE ZQUESTIONID IN ({string.Join(",", idsToDelete)})");
            }
        }
    }
}
