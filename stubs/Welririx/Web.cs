// Stand-in for the Welririx framework (Welririx.UI.Web): applets, pages, the user and the
// commands that applets send to their page. The server part lives in ApplicationServer.
using System;
using System.Collections.Generic;
using System.Linq;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web.ApplicationState;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.UI.Web.Events
{
    public delegate Result EventDelegate(params object[] p_objParams);
}

namespace Welririx.UI.Web.ApplicationState
{
    /// <summary>
    /// An applet's state values, kept from one request to the next.
    /// </summary>
    public class StateValues : Dictionary<string, object>
    {
    }
}

namespace Welririx.UI.Web
{
    #region User_and_page

    public class User
    {
        private readonly HashSet<int> m_setRights;

        /// <summary>A user holding the given access rights; null means every right.</summary>
        public User(IEnumerable<int> p_objRights)
        {
            m_setRights = p_objRights == null ? null : new HashSet<int>(p_objRights);
        }

        public bool HasAccess(int p_iAccessId)
        {
            return m_setRights == null || m_setRights.Contains(p_iAccessId);
        }
    }

    public class Page
    {
        public string HeaderTitle { get; set; }
        public event EventHandler Load;
        internal AppletWindow Window { get; set; }

        protected virtual void OnInit(EventArgs e)
        {
        }

        protected virtual void OnLoad(EventArgs e)
        {
            if (Load != null)
            {
                Load(this, e);
            }
        }

        internal void Initialise()
        {
            OnInit(EventArgs.Empty);
            OnLoad(EventArgs.Empty);
        }

        public Result AddCommand(Command p_objCommand)
        {
            Window.Server.Write(p_objCommand.ToString());
            return p_objCommand.Apply(Window);
        }
    }

    #endregion

    #region Commands

    public abstract class Command
    {
        internal abstract Result Apply(AppletWindow p_objWindow);

        internal static Result Failure(object p_objSource, string p_sMessage)
        {
            return new Result(p_objSource, 1, ResultSeverity.Error, p_sMessage);
        }
    }

    public abstract class TreeCommand : Command
    {
        protected TreeCommand(string p_sTreeID, string p_sNodeID)
        {
            TreeID = p_sTreeID;
            NodeID = p_sNodeID;
        }

        public string TreeID { get; private set; }
        public string NodeID { get; private set; }

        internal override Result Apply(AppletWindow p_objWindow)
        {
            Tree l_objTree = p_objWindow.FindControl(TreeID) as Tree;
            TreeNodeWeb l_objNode = l_objTree == null ? null : l_objTree.Root.Find(NodeID);
            return l_objNode == null ? Failure(this, "No node " + NodeID + " in tree " + TreeID + ".") : Apply(l_objTree, l_objNode);
        }

        protected abstract Result Apply(Tree p_objTree, TreeNodeWeb p_objNode);
    }

    public class CmdAddTreeNode : TreeCommand
    {
        public CmdAddTreeNode(string p_sTreeID, string p_sParentNodeID, TreeNodeWeb p_objNode) : base(p_sTreeID, p_sParentNodeID)
        {
            Node = p_objNode;
        }

        public TreeNodeWeb Node { get; private set; }

        protected override Result Apply(Tree p_objTree, TreeNodeWeb p_objParent)
        {
            int l_iIndex = p_objParent.Children.FindIndex(p_objChild => p_objChild.ID == Node.ID);
            if (l_iIndex >= 0)
            {
                p_objParent.Children[l_iIndex] = Node;
            }
            else
            {
                p_objParent.Children.Add(Node);
            }
            p_objParent.IsLoaded = true;
            p_objParent.HasNoMoreNodes = false;
            return Result.Success;
        }

        public override string ToString()
        {
            return "tree: add " + Node.ID + " \"" + Node.Text + "\" under " + NodeID;
        }
    }

    public class CmdResetNode : TreeCommand
    {
        public CmdResetNode(string p_sTreeID, string p_sNodeID) : base(p_sTreeID, p_sNodeID)
        {
        }

        protected override Result Apply(Tree p_objTree, TreeNodeWeb p_objNode)
        {
            p_objNode.Children.Clear();
            p_objNode.IsLoaded = false;
            p_objNode.HasNoMoreNodes = false;
            return Result.Success;
        }

        public override string ToString()
        {
            return "tree: reset " + NodeID;
        }
    }

    public class CmdNoMoreTreeNodes : TreeCommand
    {
        public CmdNoMoreTreeNodes(string p_sTreeID, string p_sNodeID) : base(p_sTreeID, p_sNodeID)
        {
        }

        protected override Result Apply(Tree p_objTree, TreeNodeWeb p_objNode)
        {
            p_objNode.HasNoMoreNodes = true;
            return Result.Success;
        }

        public override string ToString()
        {
            return "tree: no more nodes under " + NodeID;
        }
    }

    public class CmdTreeDeleteNode : TreeCommand
    {
        public CmdTreeDeleteNode(string p_sTreeID, string p_sNodeID) : base(p_sTreeID, p_sNodeID)
        {
        }

        protected override Result Apply(Tree p_objTree, TreeNodeWeb p_objNode)
        {
            TreeNodeWeb l_objParent = p_objTree.Root.FindParent(NodeID);
            if (l_objParent == null)
            {
                return Failure(this, "Node " + NodeID + " has no parent to be deleted from.");
            }
            l_objParent.Children.Remove(p_objNode);
            return Result.Success;
        }

        public override string ToString()
        {
            return "tree: delete " + NodeID;
        }
    }

    public class CmdAddTreeContextMenuCommands : TreeCommand
    {
        public CmdAddTreeContextMenuCommands(string p_sTreeID, string p_sNodeID, bool p_bReplace, MenuCommandCollection p_objCommands) : base(p_sTreeID, p_sNodeID)
        {
            Replace = p_bReplace;
            Commands = p_objCommands;
        }

        public bool Replace { get; private set; }
        public MenuCommandCollection Commands { get; private set; }

        protected override Result Apply(Tree p_objTree, TreeNodeWeb p_objNode)
        {
            if (Replace)
            {
                p_objNode.Menu.Clear();
            }
            p_objNode.Menu.AddRange(Commands);
            return Result.Success;
        }

        public override string ToString()
        {
            return "tree: menu of " + NodeID + ": " + string.Join(", ", Commands.Select(p_objCommand => p_objCommand.Text + " (" + p_objCommand.Handler + ", right " + p_objCommand.ViewAccessId + ")"));
        }
    }

    public class CmdSetValidationMsg : Command
    {
        public CmdSetValidationMsg(string p_sDecoratedName, string p_sMessage)
        {
            DecoratedName = p_sDecoratedName;
            Message = p_sMessage;
        }

        public string DecoratedName { get; private set; }
        public string Message { get; private set; }

        internal override Result Apply(AppletWindow p_objWindow)
        {
            Control l_objControl = p_objWindow.Controls.FirstOrDefault(p_objControl => p_objWindow.Applet.GetDecoratedName(p_objControl.ID) == DecoratedName);
            if (l_objControl == null)
            {
                return Failure(this, "No control " + DecoratedName + " for a validation message.");
            }
            l_objControl.ValidationMessage = Message;
            return Result.Success;
        }

        public override string ToString()
        {
            return "validation " + DecoratedName + ": " + Message;
        }
    }

    public class CmdSetControlAttribute : Command
    {
        public CmdSetControlAttribute(string p_sControlID, string p_sAttribute, object p_objValue)
        {
            ControlID = p_sControlID;
            Attribute = p_sAttribute;
            AttributeValue = p_objValue;
        }

        public string ControlID { get; private set; }
        public string Attribute { get; private set; }
        public object AttributeValue { get; private set; }

        internal override Result Apply(AppletWindow p_objWindow)
        {
            Control l_objControl = p_objWindow.FindControl(ControlID);
            bool l_bValue = Convert.ToBoolean(AttributeValue);
            if (l_objControl != null && Attribute == "enabled")
            {
                l_objControl.Enabled = l_bValue;
            }
            else if (l_objControl != null && Attribute == "visible")
            {
                l_objControl.Visible = l_bValue;
            }
            else
            {
                return Failure(this, "Unable to set " + Attribute + " of control " + ControlID + ".");
            }
            return Result.Success;
        }

        public override string ToString()
        {
            return "attribute " + ControlID + "." + Attribute + " = " + AttributeValue;
        }
    }

    public class CmdShowMessageBox : Command
    {
        public enum MessageBoxType
        {
            MBTOk,
            Error,
            Warning,
            Question
        }

        public enum MessageBoxButton
        {
            Ok,
            YesNo
        }

        public CmdShowMessageBox(string p_sText, MessageBoxType p_enmType, EventDelegate p_objDelegate, MessageBoxButton p_enmButtons)
        {
            Text = p_sText;
            Type = p_enmType;
            Delegate = p_objDelegate;
            Buttons = p_enmButtons;
        }

        public string Text { get; private set; }
        public MessageBoxType Type { get; private set; }
        public EventDelegate Delegate { get; private set; }
        public MessageBoxButton Buttons { get; private set; }

        /// <summary>The buttons' texts, which the user's answer hands to the delegate.</summary>
        public string[] ButtonTexts
        {
            get { return Buttons == MessageBoxButton.YesNo ? new[] { "Yes", "No" } : new[] { "Ok" }; }
        }

        internal override Result Apply(AppletWindow p_objWindow)
        {
            p_objWindow.Server.MessageBox = Delegate == null ? null : this;
            return Result.Success;
        }

        public override string ToString()
        {
            return "message box (" + Type + ", " + string.Join("/", ButtonTexts) + "): " + Text;
        }
    }

    #endregion

    #region Applets

    /// <summary>
    /// An applet: the logic behind one window of the application. The server opens it
    /// (SetDefaultValues, InitView, then InitialLoad once a page is set) and runs its handlers.
    /// </summary>
    public abstract class VisualApplet
    {
        private readonly StateValues m_objState = new StateValues();

        public CompList CompList { get; } = new CompList();
        public User CurrentUser { get; internal set; }
        public Page Page
        {
            get { return Window == null ? null : Window.Page; }
        }

        internal ApplicationServer Server { get; set; }
        internal AppletWindow Window { get; set; }
        internal EventDelegate CloseDelegate { get; set; }

        protected virtual string PageUrl
        {
            get { return null; }
        }

        /// <summary>The folder where the views ship.</summary>
        protected string PagePath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/', '\\'); }
        }

        protected internal virtual Result SetDefaultValues()
        {
            return Result.Success;
        }

        protected internal virtual void CleanUpStateSettings()
        {
        }

        public virtual Result InitView()
        {
            return Result.Success;
        }

        protected internal virtual Result InitialLoad()
        {
            return Result.Success;
        }

        public virtual Result GridRearrangeClosed(params object[] args)
        {
            return Result.Success;
        }

        protected object NewComponent(string p_sMoniker, object p_objUser)
        {
            return ServerApplication.NewComponent(p_sMoniker, p_objUser);
        }

        protected object NewComponent(string p_sMoniker)
        {
            return ServerApplication.NewComponent(p_sMoniker, CurrentUser);
        }

        protected Result SetViewPage(string p_sUrl)
        {
            return Server.OpenWindow(this, p_sUrl, null, false);
        }

        protected Result OpenModalWindow(string p_sUrl, int p_iWidth, int p_iHeight, string p_sTitle)
        {
            return Server.OpenWindow(this, p_sUrl, p_sTitle + " (" + p_iWidth + "x" + p_iHeight + ")", true);
        }

        protected Result SetViewTabTitle(string p_sTitle)
        {
            Server.Write("tab title: " + p_sTitle);
            return Result.Success;
        }

        protected Result SwapView(string p_sContainerID, string p_sUrl)
        {
            return Server.SwapView(Window, p_sContainerID, p_sUrl);
        }

        protected Result CallChildApplet(string p_sAppletName, EventDelegate p_objDelegate, params object[] p_objArgs)
        {
            return Server.CallChildApplet(this, p_sAppletName, p_objDelegate, p_objArgs);
        }

        protected Result CloseModalView(bool p_bIsOk, params object[] p_objValues)
        {
            return Server.CloseWindow(this, p_bIsOk, p_objValues);
        }

        protected Control FindControl(string p_sID)
        {
            return Window == null ? null : Window.FindControl(p_sID);
        }

        protected object GetControlValue(string p_sID)
        {
            Control l_objControl = FindControl(p_sID);
            return l_objControl == null ? null : l_objControl.Value;
        }

        protected object GetControlValueContaining(string p_sPart)
        {
            Control l_objControl = Window == null ? null : Window.Controls.FirstOrDefault(p_objControl => p_objControl.ID.Contains(p_sPart));
            return l_objControl == null ? null : l_objControl.Value;
        }

        protected internal string GetDecoratedName(string p_sID)
        {
            return GetType().Name + "_" + p_sID;
        }

        /// <summary>
        /// Gives each empty Required control that the user can see a validation message; false when any is empty.
        /// </summary>
        protected bool ValidatePageControls()
        {
            bool l_bIsValid = true;
            foreach (Control l_objControl in Window.Controls.Where(p_objControl => p_objControl.Required && p_objControl.Visible))
            {
                if (string.IsNullOrWhiteSpace(Converter.CastToString(l_objControl.Value)))
                {
                    l_bIsValid = false;
                    Page.AddCommand(new CmdSetValidationMsg(GetDecoratedName(l_objControl.ID), "A value is required."));
                }
            }
            return l_bIsValid;
        }

        protected Result OpenMessageBox(string p_sText, CmdShowMessageBox.MessageBoxType p_enmType)
        {
            return Page.AddCommand(new CmdShowMessageBox(p_sText, p_enmType, null, CmdShowMessageBox.MessageBoxButton.Ok));
        }

        protected Result OpenMessageBox(string p_sText, CmdShowMessageBox.MessageBoxType p_enmType, EventDelegate p_objDelegate, CmdShowMessageBox.MessageBoxButton p_enmButtons)
        {
            return Page.AddCommand(new CmdShowMessageBox(p_sText, p_enmType, p_objDelegate, p_enmButtons));
        }

        protected Result LoadLocalString(ref string p_sText, string p_sID)
        {
            return Welririx.Core.ServerApplication.Strings.LoadLocalString(ref p_sText, this, p_sID);
        }

        protected void SaveStateValue(string p_sKey, object p_objValue)
        {
            m_objState[p_sKey] = p_objValue;
        }

        protected object GetStateValue(string p_sKey)
        {
            object l_objValue;
            m_objState.TryGetValue(p_sKey, out l_objValue);
            return l_objValue;
        }

        protected void ClearStateValue(string p_sKey)
        {
            m_objState.Remove(p_sKey);
        }
    }

    /// <summary>
    /// An applet that another applet opens, usually as a modal window.
    /// </summary>
    public abstract class ChildVisualApplet : VisualApplet
    {
    }

    #endregion
}
