/*
 * Runs the SQL of the usage estimation components on the application database and turns each
 * exception into an error Result instead of letting it escape. Each call opens its own connection
 * through ApplicationDatabase and disposes the connection, command and reader before returning.
 * Query hands rows to a callback, and Count and the components' loads build on it. Execute runs
 * statements and reads back the key of an inserted row. The formula helpers fill
 * WelririxEventHandler objects from stored handler keys.
 */
using System;
using System.Collections.Generic;
using System.Data;

using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.MeterManagement.Water
{
    /// <summary>
    /// Reads and writes the usage estimation tables of the application database for the business
    /// components. Values are bound to the parameters @p0, @p1, ... in order.
    /// </summary>
    internal static class UsageEstimationData
    {
        #region Result_codes

        /// <summary>
        /// Codes put into the error Results of these components: null input, a database exception,
        /// or no row for a key.
        /// </summary>
        public struct ResultCodes
        {
            public const long NULLComponent = 0;
            public const long FAILEDOperation = 1;
            public const long NOTFOUNDRecord = 2;
        }

        #endregion

        #region Commands

        internal static Result Execute(object p_objOwner, string p_sMethod, string p_sSql, params object[] p_objValues)
        {
            // The new key is read and discarded, so this overload serves updates and deletes.
            int l_iNewKey;
            return Execute(p_objOwner, p_sMethod, p_sSql, out l_iNewKey, p_objValues);
        }

        /// <summary>
        /// Runs the statement; p_iNewKey is the key that an insert gave its row.
        /// </summary>
        internal static Result Execute(object p_objOwner, string p_sMethod, string p_sSql, out int p_iNewKey, params object[] p_objValues)
        {
            Result l_objResult = Result.Success;
            // Set before the try, so the out value is the int default when the statement throws.
            p_iNewKey = NullDefault.IntDefault;
            try
            {
                using (IDbConnection l_objConnection = ApplicationDatabase.Open())
                {
                    using (IDbCommand l_objCommand = ApplicationDatabase.NewCommand(l_objConnection, p_sSql, p_objValues))
                    {
                        l_objCommand.ExecuteNonQuery();
                    }
                    // This must run on the same connection as the statement, because SQLite's
                    // last_insert_rowid() reports the last insert made on that connection. A new
                    // connection would not see that insert.
                    using (IDbCommand l_objCommand = ApplicationDatabase.NewCommand(l_objConnection, "SELECT last_insert_rowid()"))
                    {
                        p_iNewKey = Converter.CastToInt(l_objCommand.ExecuteScalar());
                    }
                }
            }
            catch (Exception l_objException)
            {
                // Any exception, from opening the connection to reading the key, becomes a
                // FAILEDOperation error naming p_sMethod.
                l_objResult += new Result(p_objOwner, ResultCodes.FAILEDOperation, ResultSeverity.Error,
                    "Failed operation on the database in " + p_sMethod + "(): " + l_objException.Message);
            }
            return l_objResult;
        }

        /// <summary>
        /// Runs the query and hands each row to p_fnRead.
        /// </summary>
        internal static Result Query(object p_objOwner, string p_sMethod, string p_sSql, Action<IDataRecord> p_fnRead, params object[] p_objValues)
        {
            Result l_objResult = Result.Success;
            try
            {
                using (IDbConnection l_objConnection = ApplicationDatabase.Open())
                using (IDbCommand l_objCommand = ApplicationDatabase.NewCommand(l_objConnection, p_sSql, p_objValues))
                using (IDataReader l_objReader = l_objCommand.ExecuteReader())
                {
                    // Each row reaches p_fnRead while the reader is on it, and the record changes
                    // once the reader moves on, so the callback must copy what it needs. An
                    // exception from p_fnRead is caught below like a database error.
                    while (l_objReader.Read())
                    {
                        p_fnRead(l_objReader);
                    }
                }
            }
            catch (Exception l_objException)
            {
                l_objResult += new Result(p_objOwner, ResultCodes.FAILEDOperation, ResultSeverity.Error,
                    "Failed load from the database in " + p_sMethod + "(): " + l_objException.Message);
            }
            return l_objResult;
        }

        internal static Result Count(object p_objOwner, string p_sMethod, string p_sSql, ref int p_iCount, params object[] p_objValues)
        {
            int l_iCount = NullDefault.IntDefault;
            // COUNT(*) yields one row, so the callback runs once, and the value reaches p_iCount
            // only on success.
            Result l_objResult = Query(p_objOwner, p_sMethod, p_sSql, p_objRecord => l_iCount = Converter.CastToInt(p_objRecord[0]), p_objValues);
            if (l_objResult.IsSuccess)
            {
                p_iCount = l_iCount;
            }
            return l_objResult;
        }

        internal static Result NotFound(object p_objOwner, string p_sMethod, int p_iKey)
        {
            // The error used by the LoadByKey methods when the query succeeded but no row had the
            // key.
            return new Result(p_objOwner, ResultCodes.NOTFOUNDRecord, ResultSeverity.Error, "No record with key " + p_iKey + " in " + p_sMethod + "().");
        }

        /// <summary>
        /// A stored reference: null for the int default.
        /// </summary>
        internal static object KeyOrNull(int p_iKey)
        {
            // Setup group keys are written through this, so an unset group is passed as null
            // rather than as the int default.
            return p_iKey == NullDefault.IntDefault ? null : (object)p_iKey;
        }

        #endregion

        #region Formulas

        /// <summary>
        /// Gives formulas stored as handler keys their display names, through the formula type.
        /// </summary>
        internal static Result LoadFormulas(WelririxEventHandler[] p_arrFormulas, int[] p_arrHandlerKeys)
        {
            Result l_objResult = Result.Success;
            for (int l_iIndex = 0; l_iIndex < p_arrFormulas.Length; l_iIndex++)
            {
                // The key and display name are reset for each handler before the lookup, so a
                // handler whose key is unset ends up with an empty name.
                p_arrFormulas[l_iIndex].HandlerKey = p_arrHandlerKeys[l_iIndex];
                p_arrFormulas[l_iIndex].HandlerDisplayName = NullDefault.StringDefault;
                if (p_arrHandlerKeys[l_iIndex] != NullDefault.IntDefault)
                {
                    DBOperativeCollection l_objFilters = new DBOperativeCollection();
                    // The handler loads through a filter on EventHandler.HandlerKey. Its Load
                    // result is added, and the loop goes on after a failure.
                    l_objFilters.Add(new IDOperativeByCommonID("Core", "EventHandler.HandlerKey", ComparisonOperator.Equal, p_arrHandlerKeys[l_iIndex]));
                    l_objResult += p_arrFormulas[l_iIndex].Load(l_objFilters);
                }
            }
            return l_objResult;
        }

        internal static void ClearFormulas(WelririxEventHandler[] p_arrFormulas)
        {
            // Reuses LoadFormulas with a new key array of the same length. The Result it returns
            // is dropped.
            LoadFormulas(p_arrFormulas, new int[p_arrFormulas.Length]);
        }

        internal static void CopyFormula(WelririxEventHandler p_objTarget, WelririxEventHandler p_objSource)
        {
            // Only the key and display name are copied; the target stays its own object.
            p_objTarget.HandlerKey = p_objSource.HandlerKey;
            p_objTarget.HandlerDisplayName = p_objSource.HandlerDisplayName;
        }

        #endregion
    }
}
