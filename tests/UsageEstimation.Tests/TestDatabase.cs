/*
 * Gives each test its own database file and a way to register formulas in it. The file path is a
 * static setting, so test parallelization is switched off for the assembly to stop one test from
 * redirecting another's database.
 */
using System;
using System.Data;
using System.IO;
using Welririx.Core.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UsageEstimation.Tests
{
    /// <summary>
    /// Each test class instance works on a new application database file.
    /// </summary>
    public abstract class TestDatabase : IDisposable
    {
        protected TestDatabase()
        {
            // xUnit builds a new class instance for each test, so each test gets a fresh file
            // name.
            ApplicationDatabase.FilePath = Path.Combine(Path.GetTempPath(), "usage-estimation-" + Guid.NewGuid().ToString("N") + ".db");
        }

        /// <summary>
        /// Registers a formula (event handler) of the named event and returns its key.
        /// </summary>
        protected static int AddFormula(string p_sEventName, string p_sDisplayName)
        {
            // Both commands share one connection because last_insert_rowid reports the last insert
            // made on that connection only.
            using (IDbConnection l_objConnection = ApplicationDatabase.Open())
            {
                using (IDbCommand l_objCommand = ApplicationDatabase.NewCommand(l_objConnection,
                    "INSERT INTO EventHandler (EventKey, HandlerDisplayName) SELECT EventKey, @p1 FROM WelririxEvent WHERE Name = @p0", p_sEventName, p_sDisplayName))
                {
                    l_objCommand.ExecuteNonQuery();
                }
                using (IDbCommand l_objCommand = ApplicationDatabase.NewCommand(l_objConnection, "SELECT last_insert_rowid()"))
                {
                    return Convert.ToInt32(l_objCommand.ExecuteScalar());
                }
            }
        }

        public void Dispose()
        {
            // Runs when xUnit disposes the instance after its test and removes that test's file.
            File.Delete(ApplicationDatabase.FilePath);
        }
    }
}
