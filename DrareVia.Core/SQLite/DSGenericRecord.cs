/*
 * Runs raw SQL on an open SQLite connection and returns every row as a list of name/value pairs.
 * GenericQuery prepares the statement, binds each parameter through Bind, steps through the rows
 * and turns each column into a .NET value through Read. A record is a plain list rather than a
 * dictionary, so rows with duplicate or differently cased column names keep every column, and the
 * string indexer chooses among them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using SQLitePCL;

namespace SQLite
{
    /// <summary>
    /// One row of a query: its columns by name, in the order the query gave them.
    /// </summary>
    public class DSGenericRecord : List<KeyValuePair<string, object>>
    {
        /// <summary>
        /// Names are matched without regard to case and the first match is returned, so
        /// record["id"] finds a column named ID, and in a join with two ID columns the leftmost one
        /// wins. An absent name throws instead of returning null, which keeps a real NULL value
        /// apart from a misspelt name.
        /// </summary>
        public object this[string columnName]
        {
            get
            {
                foreach (var column in this.Where(c => string.Equals(c.Key, columnName, StringComparison.OrdinalIgnoreCase)))
                {
                    return column.Value;
                }
                throw new KeyNotFoundException("No column " + columnName);
            }
        }
    }

    public class DSGenericRecordList : List<DSGenericRecord>
    {
    }
}

namespace DrareVia.Core.Persistence
{
    public static class GenericQueryExtensions
    {
        /// <summary>
        /// Runs the query with its ? parameters bound in order; integers come back as long, reals as
        /// double, text as string, blobs as byte[] and NULL as null.
        /// </summary>
        public static DSGenericRecordList GenericQuery(this SQLiteConnection connection, string sql, params object[] parameters)
        {
            var records = new DSGenericRecordList();
            // A syntax error or an unknown table fails here, before any parameter is bound, and
            // the message is read from the connection because no statement exists yet.
            if (raw.sqlite3_prepare_v2(connection.Handle, sql, out sqlite3_stmt statement) != raw.SQLITE_OK)
            {
                throw new InvalidOperationException(raw.sqlite3_errmsg(connection.Handle).utf8_to_string());
            }

            // Releases the prepared statement on every path, including the throws from a bind or a
            // failed step below.
            using (statement)
            {
                for (var i = 0; i < parameters.Length; i++)
                {
                    // SQLite numbers its parameters from 1, so parameters[0] fills the first ?.
                    // Placeholders left without a value stay NULL, following SQLite's rule for
                    // unbound parameters.
                    Bind(statement, i + 1, parameters[i]);
                }

                int result;
                while ((result = raw.sqlite3_step(statement)) == raw.SQLITE_ROW)
                {
                    var record = new DSGenericRecord();
                    // Column names are read from the statement again for every row, so each record
                    // carries its own copy of the names.
                    for (var column = 0; column < raw.sqlite3_column_count(statement); column++)
                    {
                        record.Add(new KeyValuePair<string, object>(raw.sqlite3_column_name(statement, column).utf8_to_string(), Read(statement, column)));
                    }
                    records.Add(record);
                }

                // The loop also stops on any result other than a row, such as a busy database or a
                // constraint error. This check turns every such end into an exception, so a partly
                // read result is never returned.
                if (result != raw.SQLITE_DONE)
                {
                    throw new InvalidOperationException(raw.sqlite3_errmsg(connection.Handle).utf8_to_string());
                }
            }
            return records;
        }

        private static void Bind(sqlite3_stmt statement, int index, object value)
        {
            switch (value)
            {
                case null:
                    raw.sqlite3_bind_null(statement, index);
                    break;
                case string text:
                    raw.sqlite3_bind_text(statement, index, text);
                    break;
                case byte[] bytes:
                    raw.sqlite3_bind_blob(statement, index, bytes);
                    break;
                // float and decimal are widened to double, so a decimal with more than about 15
                // significant digits loses precision.
                case double _:
                case float _:
                case decimal _:
                    raw.sqlite3_bind_double(statement, index, Convert.ToDouble(value));
                    break;
                case DateTime date:
                    // Dates are stored as 24-hour text without fractions of a second, so two
                    // values within the same second compare equal.
                    raw.sqlite3_bind_text(statement, index, date.ToString("yyyy-MM-dd HH:mm:ss"));
                    break;
                // Everything else, such as int, long, bool or an enum, is stored as a 64-bit
                // integer, with true as 1. A type that Convert.ToInt64 cannot handle throws here,
                // after the earlier parameters are already bound.
                default:
                    raw.sqlite3_bind_int64(statement, index, Convert.ToInt64(value));
                    break;
            }
        }

        private static object Read(sqlite3_stmt statement, int column)
        {
            // The type is that of this row's value, not the column's declared type, so one column
            // can give long in one row and string in another. Text values fall to the default
            // case.
            switch (raw.sqlite3_column_type(statement, column))
            {
                case raw.SQLITE_INTEGER:
                    return raw.sqlite3_column_int64(statement, column);
                case raw.SQLITE_FLOAT:
                    return raw.sqlite3_column_double(statement, column);
                case raw.SQLITE_BLOB:
                    return raw.sqlite3_column_blob(statement, column).ToArray();
                case raw.SQLITE_NULL:
                    return null;
                default:
                    return raw.sqlite3_column_text(statement, column).utf8_to_string();
            }
        }
    }
}
