// Stand-in for the Welririx application server's front end: opens an applet for a user and takes
// the user's actions, one a line, from standard input (see ApplicationServer.Execute).
using System;
using System.IO;
using System.Linq;
using Welririx.Core.Data;
using Welririx.UI.Web;

namespace Welririx.Host
{
    public static class Program
    {
        public static int Main(string[] p_arrArgs)
        {
            string l_sDatabase = "welririx.db";
            string l_sRights = "all";
            string l_sApplet = "Welririx.MeterManagement.Water.ManageUsageEstimationSetupApplet";
            for (int l_iIndex = 0; l_iIndex < p_arrArgs.Length; l_iIndex++)
            {
                if (p_arrArgs[l_iIndex] == "--db" && l_iIndex + 1 < p_arrArgs.Length)
                {
                    l_sDatabase = p_arrArgs[++l_iIndex];
                }
                else if (p_arrArgs[l_iIndex] == "--rights" && l_iIndex + 1 < p_arrArgs.Length)
                {
                    l_sRights = p_arrArgs[++l_iIndex];
                }
                else if (p_arrArgs[l_iIndex].StartsWith("--"))
                {
                    Console.Error.WriteLine("usage: Welririx.Host.exe [--db FILE] [--rights all|N,N,...] [APPLET]");
                    return 2;
                }
                else
                {
                    l_sApplet = p_arrArgs[l_iIndex];
                }
            }

            ApplicationDatabase.FilePath = Path.GetFullPath(l_sDatabase);
            if (!File.Exists(ApplicationDatabase.FilePath))
            {
                // A new database gets the sample data that ships with the host.
                using (System.Data.IDbConnection l_objConnection = ApplicationDatabase.Open())
                {
                    string l_sSamples = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "samples");
                    foreach (string l_sScript in Directory.Exists(l_sSamples) ? Directory.GetFiles(l_sSamples, "*.sql").OrderBy(p_sName => p_sName).ToArray() : new string[0])
                    {
                        ApplicationDatabase.ExecuteScript(l_objConnection, File.ReadAllText(l_sScript));
                    }
                }
            }

            User l_objUser = new User(l_sRights == "all" ? null : l_sRights.Split(',').Select(int.Parse));
            ApplicationServer l_objServer = new ApplicationServer(l_objUser, Console.Out);
            l_objServer.Open(l_sApplet);
            string l_sLine;
            while ((l_sLine = Console.ReadLine()) != null)
            {
                if (l_sLine.Trim().Length > 0 && !l_sLine.TrimStart().StartsWith("#"))
                {
                    Console.WriteLine("> " + l_sLine.Trim());
                    l_objServer.Execute(l_sLine);
                }
            }
            return 0;
        }
    }
}
