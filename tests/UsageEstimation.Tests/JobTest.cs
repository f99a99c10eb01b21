/*
 * Opens the usage estimation setup tab as a user, drives it with text actions, then inspects its
 * tree, controls and output. Open must run before Do or any lookup, because they all go through
 * Server. Calling Open again replaces Server but keeps writing to the same output buffer.
 */
using System.IO;
using System.Linq;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace UsageEstimation.Tests
{
    /// <summary>
    /// Runs a user's actions on the tab through the application server's stand-in.
    /// </summary>
    public abstract class JobTest : TestDatabase
    {
        /// <summary>
        /// Every server this instance opens shares this writer, so output keeps accumulating across
        /// Open calls.
        /// </summary>
        private readonly StringWriter m_objOutput = new StringWriter();

        protected ApplicationServer Server { get; private set; }

        protected ApplicationServer Open(params int[] p_arrRights)
        {
            // With no rights given, the user receives null instead of an empty array.
            Server = new ApplicationServer(new User(p_arrRights.Length == 0 ? null : p_arrRights), m_objOutput);
            Server.Open("Welririx.MeterManagement.Water.ManageUsageEstimationSetupApplet");
            return Server;
        }

        /// <summary>
        /// Runs the actions and returns what the page showed meanwhile.
        /// </summary>
        protected string Do(params string[] p_arrActions)
        {
            // The buffer length is noted first so that only this call's output is returned; for
            // example, if 120 characters were already written, the result starts at index 120.
            int l_iStart = m_objOutput.GetStringBuilder().Length;
            foreach (string l_sAction in p_arrActions)
            {
                Server.Execute(l_sAction);
            }
            return m_objOutput.ToString().Substring(l_iStart);
        }

        protected string CreateGroup(string p_sNodeID, string p_sGroupID)
        {
            return Do("menu " + p_sNodeID + " OnClickCreateGroup", "set ebRuleGroupID " + p_sGroupID, "click OnClickSave");
        }

        protected string CreateRule(string p_sNodeID, string p_sRuleID)
        {
            return Do("menu " + p_sNodeID + " OnClickCreateRule", "set ebRuleID " + p_sRuleID, "click OnClickSave");
        }

        protected TreeNodeWeb Node(string p_sNodeID)
        {
            // The tree is looked up in the first window, so it stays reachable while a popup is on
            // top.
            return Server.Windows[0].Controls.OfType<Tree>().Single().Root.Find(p_sNodeID);
        }

        protected string[] Children(string p_sNodeID)
        {
            return Node(p_sNodeID).Children.Select(p_objNode => p_objNode.ID + " " + p_objNode.Text).ToArray();
        }

        protected Control Control(string p_sID)
        {
            // Looks in the top window, which is the popup while one is open.
            return Server.TopWindow.FindControl(p_sID);
        }

        protected string Text(string p_sID)
        {
            return (string)Control(p_sID).Value;
        }
    }
}
