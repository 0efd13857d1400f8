/*
 * Checks a user database: the file must exist, must be registerable, and each of eight named
 * tables must be queryable, with exceptions turned into a failed Result.
 */
using System;
using CommonLibrary.Exceptions;
using DrareVia.Core.Contracts.Persistence;

namespace DrareVia.Core.Persistence.Validation
{
    public class UserDbValidator : DBValidator
    {
        public UserDbValidator(IDSPersistence persistence)
            : base(persistence, new string[] {
                "AIRCRAFT",
                "CHAPTER",
                "COMPLEXITY",
                "FLAG",
                "QUESTION",
                "SESSION",
                "SETTING",
                "VARIABLE"
            })
        {
        }

        public Result ValidateDb(string fileFullPath)
        {
            try
            {
                // Any exception that escapes the base checks becomes a failed Result instead of
                // reaching the caller.
                return base.Validate(fileFullPath);
            }
            catch (Exception exp)
            {
                return Result.Fail("Database validation failed: " + exp.Message);
            }
        }
    }
}
