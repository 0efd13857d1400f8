/*
 * Checks a database file by registering it under a fixed validator context and then querying each
 * required table. It stops at the first failure and reports it as a Result with a message.
 * Subclasses supply the table names and call Validate. Registration writes the shared path table,
 * so it replaces whatever path the validator context held before.
 */
using System;
using System.Collections.Generic;
using CommonLibrary.Exceptions;
using DrareVia.Core.Contracts.Persistence;
using File = CommonLibrary.FileSystem.DSFile;

namespace DrareVia.Core.Persistence.Validation
{
    public class DBValidator
    {
        #region protected members

        protected IEnumerable<string> tablesToBePresent;

        #endregion

        #region ctors

        protected DBValidator(IDSPersistence persistence, IEnumerable<string> tablesToBePresent)
        {
            this.persistence = persistence;
            this.tablesToBePresent = tablesToBePresent;
        }

        #endregion

        #region overrides

        protected Result Validate(string fileFullPath)
        {
            // Checked first so that a missing file fails with its own message before any path is
            // registered.
            if (!File.Exists(fileFullPath))
            {
                return Result.Fail("Database file doesn't exist");
            }

            string errMsg;

            if(!InitializeDB(fileFullPath, out errMsg))
            {
                return Result.Fail(errMsg);
            }

            if (tablesToBePresent != null)
            {
                foreach (var tableName in tablesToBePresent)
                {
                    // Blank entries are skipped rather than treated as failures; a null list skips
                    // all table checks.
                    if(string.IsNullOrWhiteSpace(tableName))
                    {
                        continue;
                    }

                    if (!TableHasRecords(tableName, out errMsg))
                    {
                        return Result.Fail(errMsg);
                    }
                }
            }

            return Result.Ok();
        }

        #endregion

        #region private members

        IDSPersistence persistence;

        bool InitializeDB(string fileFullPath, out string errMsg)
        {
            errMsg = string.Empty;

            try
            {
                //Set the data source for custom db context
                persistence.SetDB(fileFullPath, DB_CONTEXT_ID);
            }
            catch (Exception exp)
            {
                errMsg = "Failed opening database file: " + exp.Message;
                // On failure the exception text is kept in errMsg, and Validate returns it as the
                // failure message.
                return false;
            }

            return true;
        }

        bool TableHasRecords(string tableName, out string errMsg)
        {
            errMsg = string.Empty;

            try
            { 
                //Look for basic queries
                var records = persistence.Context[DB_CONTEXT_ID].RunQuery(TABLE_QUERY_PREFIX + tableName);

                if (records == null)
                {
                    errMsg = "Failed counting records in table " + tableName;
                    return false;
                }

                return true;
            }
            catch (Exception exp)
            {
                errMsg = "Failed accessing table " + tableName + ": " + exp.Message;
                return false;
            }
        }

        #endregion

        #region constant & static members

        const string DB_CONTEXT_ID = "VALIDATOR";
        /// <summary>
        /// Table names are appended as they are, so each must form a valid table reference in SQL.
        /// </summary>
        const string TABLE_QUERY_PREFIX = "SELECT count(*) FROM ";

        #endregion
    }
}
