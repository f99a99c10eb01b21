// Stand-in for the Welririx framework (Welririx.Core.Data): query filters and the application
// database, which lives in one SQLite file here.
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace Welririx.Core.Data
{
    public enum ComparisonOperator
    {
        Equal
    }

    public enum DBConnection
    {
        None
    }

    /// <summary>
    /// A filter on one field: the last part of the field path names the column. Equal is the only
    /// operator, so the filter keeps no operator.
    /// </summary>
    public class IDOperativeByCommonID
    {
        public IDOperativeByCommonID(string p_sFamily, string p_sFieldPath, ComparisonOperator p_enmOperator, object p_objValue)
        {
            FieldPath = p_sFieldPath;
            Value = p_objValue;
        }

        public string FieldPath { get; private set; }
        public object Value { get; private set; }

        public string Column
        {
            get { return FieldPath.Substring(FieldPath.LastIndexOf('.') + 1); }
        }
    }

    public class DBOperativeCollection : List<IDOperativeByCommonID>
    {
        /// <summary>
        /// " WHERE a = @p0 AND b = @p1" for the filters (empty for none); their values go to p_lstValues.
        /// </summary>
        internal string ToWhereClause(List<object> p_lstValues)
        {
            List<string> l_lstParts = new List<string>();
            foreach (IDOperativeByCommonID l_objFilter in this)
            {
                if (!Regex.IsMatch(l_objFilter.Column, "^[A-Za-z_][A-Za-z0-9_]*$"))
                {
                    throw new ArgumentException("Invalid field " + l_objFilter.FieldPath);
                }
                l_lstParts.Add(l_objFilter.Column + " = @p" + p_lstValues.Count);
                p_lstValues.Add(l_objFilter.Value);
            }
            return l_lstParts.Count == 0 ? "" : " WHERE " + string.Join(" AND ", l_lstParts);
        }
    }

    /// <summary>
    /// The application database: a SQLite file set by the host or a test. A new file is created
    /// from the framework's schema, then from each product schema (*.sql) beside the program.
    /// </summary>
    public static class ApplicationDatabase
    {
        public static string FilePath { get; set; }

        public static IDbConnection Open()
        {
            if (string.IsNullOrEmpty(FilePath))
            {
                throw new InvalidOperationException("No application database file is set.");
            }
            bool l_bIsNew = !File.Exists(FilePath);
            SqliteConnection l_objConnection = new SqliteConnection("Data Source=" + FilePath + ";Version=3");
            l_objConnection.Open();
            if (l_bIsNew)
            {
                using (StreamReader l_objReader = new StreamReader(typeof(ApplicationDatabase).Assembly.GetManifestResourceStream("Welririx.Framework.sql")))
                {
                    ExecuteScript(l_objConnection, l_objReader.ReadToEnd());
                }
                foreach (string l_sScript in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.sql").OrderBy(p_sName => p_sName))
                {
                    ExecuteScript(l_objConnection, File.ReadAllText(l_sScript));
                }
            }
            return l_objConnection;
        }

        public static void ExecuteScript(IDbConnection p_objConnection, string p_sScript)
        {
            using (IDbCommand l_objCommand = NewCommand(p_objConnection, p_sScript))
            {
                l_objCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// A command whose values are bound to the parameters @p0, @p1, ... in order.
        /// </summary>
        public static IDbCommand NewCommand(IDbConnection p_objConnection, string p_sSql, params object[] p_objValues)
        {
            IDbCommand l_objCommand = p_objConnection.CreateCommand();
            l_objCommand.CommandText = p_sSql;
            for (int l_iIndex = 0; l_iIndex < p_objValues.Length; l_iIndex++)
            {
                IDbDataParameter l_objParameter = l_objCommand.CreateParameter();
                l_objParameter.ParameterName = "@p" + l_iIndex;
                l_objParameter.Value = p_objValues[l_iIndex] ?? DBNull.Value;
                l_objCommand.Parameters.Add(l_objParameter);
            }
            return l_objCommand;
        }
    }
}
