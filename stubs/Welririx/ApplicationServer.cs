// Stand-in for the Welririx application server: opens applets and their views, binds the views'
// controls to the applets' components, and runs the user's actions, one a line. The host and the
// tests drive applets through this class.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.UI.Web
{
    /// <summary>
    /// An open window: the applet, its page and the controls of its view.
    /// </summary>
    public class AppletWindow
    {
        public VisualApplet Applet { get; internal set; }
        public string Url { get; internal set; }
        public string Title { get; internal set; }
        public bool IsModal { get; internal set; }
        public Page Page { get; internal set; }
        public List<Control> Controls { get; } = new List<Control>();
        internal ApplicationServer Server { get; set; }

        public Control FindControl(string p_sID)
        {
            return Controls.FirstOrDefault(p_objControl => p_objControl.ID == p_sID);
        }
    }

    public class ApplicationServer
    {
        private readonly List<AppletWindow> m_lstWindows = new List<AppletWindow>();

        public ApplicationServer(User p_objUser, TextWriter p_objOutput)
        {
            User = p_objUser;
            Output = p_objOutput;
        }

        public User User { get; private set; }
        public TextWriter Output { get; private set; }
        public IList<AppletWindow> Windows
        {
            get { return m_lstWindows.AsReadOnly(); }
        }
        public AppletWindow TopWindow
        {
            get { return m_lstWindows.LastOrDefault(); }
        }
        /// <summary>The open message box that waits for the user's answer, or null.</summary>
        internal CmdShowMessageBox MessageBox { get; set; }

        internal void Write(string p_sLine)
        {
            Output.WriteLine(p_sLine);
        }

        #region Opening_and_closing

        /// <summary>
        /// Opens an applet as the server does: SetDefaultValues, then InitView().
        /// </summary>
        public Result Open(string p_sAppletName)
        {
            Result l_objResult = Result.Success;
            VisualApplet l_objApplet = CreateApplet(p_sAppletName);
            if (l_objApplet == null)
            {
                l_objResult += Failure("No applet " + p_sAppletName + ".");
            }
            else
            {
                l_objResult += l_objApplet.SetDefaultValues();
                if (l_objResult.IsSuccess)
                {
                    l_objResult += l_objApplet.InitView();
                    l_objResult += Opened(l_objApplet);
                }
            }
            return Report(l_objResult);
        }

        internal Result CallChildApplet(VisualApplet p_objParent, string p_sAppletName, EventDelegate p_objDelegate, object[] p_objArgs)
        {
            Result l_objResult = Result.Success;
            VisualApplet l_objApplet = CreateApplet(p_sAppletName);
            if (l_objApplet == null)
            {
                return Failure("No applet " + p_sAppletName + ".");
            }
            l_objApplet.CloseDelegate = p_objDelegate;
            l_objResult += l_objApplet.SetDefaultValues();
            if (l_objResult.IsSuccess)
            {
                // The InitView whose parameters take the arguments, those of the same types first.
                MethodInfo[] l_arrViews = l_objApplet.GetType().GetMethods().Where(p_objMethod => p_objMethod.Name == "InitView"
                    && p_objMethod.GetParameters().Length == p_objArgs.Length).ToArray();
                MethodInfo l_objView = l_arrViews.FirstOrDefault(p_objMethod => Fits(p_objMethod, p_objArgs, true))
                    ?? l_arrViews.FirstOrDefault(p_objMethod => Fits(p_objMethod, p_objArgs, false));
                if (l_objView == null)
                {
                    return Failure("No InitView of " + p_sAppletName + " takes " + p_objArgs.Length + " such arguments.");
                }
                object[] l_arrArgs = l_objView.GetParameters().Select((p_objParameter, p_iIndex) => ConvertTo(p_objArgs[p_iIndex], p_objParameter.ParameterType)).ToArray();
                l_objResult += Invoke(l_objApplet, l_objView, l_arrArgs);
                l_objResult += Opened(l_objApplet);
            }
            return l_objResult;
        }

        private Result Opened(VisualApplet p_objApplet)
        {
            Result l_objResult = Result.Success;
            if (p_objApplet.Window == null)
            {
                Write("nothing opened: " + p_objApplet.GetType().Name + " set no page");
            }
            else
            {
                l_objResult += p_objApplet.InitialLoad();
                Display();
                Describe(p_objApplet.Window);
            }
            return l_objResult;
        }

        internal Result OpenWindow(VisualApplet p_objApplet, string p_sUrl, string p_sTitle, bool p_bIsModal)
        {
            AppletWindow l_objWindow = new AppletWindow { Applet = p_objApplet, Url = p_sUrl, Title = p_sTitle, IsModal = p_bIsModal, Server = this };
            string l_sInherits;
            Result l_objResult = LoadView(l_objWindow, p_sUrl, null, out l_sInherits);
            if (l_objResult.IsSuccess)
            {
                Type l_objPageType = l_sInherits == null ? typeof(Page) : ServerApplication.FindType(l_sInherits);
                if (l_objPageType == null)
                {
                    return Failure("No page class " + l_sInherits + ".");
                }
                l_objWindow.Page = (Page)Activator.CreateInstance(l_objPageType);
                l_objWindow.Page.Window = l_objWindow;
                l_objWindow.Page.Initialise();
                m_lstWindows.Remove(p_objApplet.Window);
                p_objApplet.Window = l_objWindow;
                m_lstWindows.Add(l_objWindow);
                Write("window opened: " + Path.GetFileName(p_sUrl) + (p_sTitle == null ? "" : " \"" + p_sTitle + "\"")
                    + (l_objWindow.Page.HeaderTitle == null ? "" : ", header \"" + l_objWindow.Page.HeaderTitle + "\""));
            }
            return l_objResult;
        }

        internal Result SwapView(AppletWindow p_objWindow, string p_sContainerID, string p_sUrl)
        {
            Container l_objContainer = p_objWindow == null ? null : p_objWindow.FindControl(p_sContainerID) as Container;
            if (l_objContainer == null)
            {
                return Failure("No container " + p_sContainerID + ".");
            }
            p_objWindow.Controls.RemoveAll(p_objControl => p_objControl.Container == p_sContainerID);
            l_objContainer.ViewUrl = p_sUrl;
            Write("view in " + p_sContainerID + ": " + Path.GetFileName(p_sUrl));
            string l_sInherits;
            return LoadView(p_objWindow, p_sUrl, p_sContainerID, out l_sInherits);
        }

        internal Result CloseWindow(VisualApplet p_objApplet, bool p_bIsOk, object[] p_objValues)
        {
            Result l_objResult = Result.Success;
            if (p_objApplet.Window == null || !p_objApplet.Window.IsModal)
            {
                return Failure("No modal window of " + p_objApplet.GetType().Name + " to close.");
            }
            m_lstWindows.Remove(p_objApplet.Window);
            p_objApplet.CleanUpStateSettings();
            Write("window closed: " + Path.GetFileName(p_objApplet.Window.Url) + (p_bIsOk ? " (ok)" : " (cancelled)"));
            p_objApplet.Window = null;
            if (p_objApplet.CloseDelegate != null)
            {
                l_objResult += p_objApplet.CloseDelegate(p_bIsOk ? p_objValues : new object[0]);
            }
            return l_objResult;
        }

        private VisualApplet CreateApplet(string p_sAppletName)
        {
            VisualApplet l_objApplet = ServerApplication.NewComponent(p_sAppletName, User) as VisualApplet;
            if (l_objApplet != null)
            {
                l_objApplet.Server = this;
                l_objApplet.CurrentUser = User;
            }
            return l_objApplet;
        }

        #endregion

        #region Views

        /// <summary>
        /// Reads the controls that a view's markup declares: &lt;wx:Type ID="..." .../&gt;, a
        /// Column belonging to the grid before it. The page directive may name an Inherits class.
        /// </summary>
        private Result LoadView(AppletWindow p_objWindow, string p_sUrl, string p_sContainerID, out string p_sInherits)
        {
            p_sInherits = null;
            if (!File.Exists(p_sUrl))
            {
                return Failure("No view " + p_sUrl + ".");
            }
            string l_sMarkup = File.ReadAllText(p_sUrl);
            Match l_objDirective = Regex.Match(l_sMarkup, "<%@[^%]*Inherits=\"([^\"]+)\"");
            if (l_objDirective.Success)
            {
                p_sInherits = l_objDirective.Groups[1].Value;
            }
            Grid l_objGrid = null;
            foreach (Match l_objElement in Regex.Matches(l_sMarkup, "<wx:(\\w+)([^>]*?)/?>"))
            {
                Dictionary<string, string> l_dicAttributes = Regex.Matches(l_objElement.Groups[2].Value, "(\\w+)=\"([^\"]*)\"").Cast<Match>()
                    .ToDictionary(p_objMatch => p_objMatch.Groups[1].Value, p_objMatch => p_objMatch.Groups[2].Value);
                Func<string, string> l_fnAttribute = p_sName => l_dicAttributes.ContainsKey(p_sName) ? l_dicAttributes[p_sName] : null;
                Control l_objControl;
                switch (l_objElement.Groups[1].Value)
                {
                    case "EditBox": l_objControl = new EditBox(); break;
                    case "CheckBox": l_objControl = new CheckBox(); break;
                    case "DropDownBox": l_objControl = new DropDownBox(); break;
                    case "Button": l_objControl = new Button { Text = l_fnAttribute("Text") }; break;
                    case "Container": l_objControl = new Container(); break;
                    case "Tree":
                        l_objControl = new Tree { Root = new TreeNodeWeb(l_fnAttribute("Root"), l_fnAttribute("RootText") ?? l_fnAttribute("Root")), OnExpand = l_fnAttribute("OnExpand") };
                        break;
                    case "Grid":
                        l_objControl = l_objGrid = new Grid { DataSource = l_fnAttribute("DataSource"), KeyField = l_fnAttribute("KeyField"), OrderField = l_fnAttribute("OrderField"), OnDelete = l_fnAttribute("OnDelete"), OnEdit = l_fnAttribute("OnEdit") };
                        break;
                    case "Column":
                        if (l_objGrid == null)
                        {
                            return Failure("A column stands before any grid in " + p_sUrl + ".");
                        }
                        l_objGrid.Columns.Add(new GridColumn { ID = l_fnAttribute("ID"), Field = l_fnAttribute("Field") });
                        continue;
                    default:
                        return Failure("Unknown control " + l_objElement.Groups[1].Value + " in " + p_sUrl + ".");
                }
                l_objControl.ID = l_fnAttribute("ID");
                l_objControl.DataMember = l_fnAttribute("DataMember");
                l_objControl.OnClick = l_fnAttribute("OnClick");
                l_objControl.Required = l_fnAttribute("Required") == "true";
                l_objControl.Visible = l_fnAttribute("Visible") != "false";
                l_objControl.Enabled = l_fnAttribute("Enabled") != "false";
                l_objControl.Container = p_sContainerID;
                p_objWindow.Controls.Add(l_objControl);
            }
            return Result.Success;
        }

        #endregion

        #region Data_binding

        /// <summary>
        /// Writes the window's bound controls into their components, text to int or bool as the
        /// property needs. A hidden control is not on the page, so it holds no entry of the user's.
        /// </summary>
        private void WriteBack(AppletWindow p_objWindow)
        {
            foreach (Control l_objControl in p_objWindow.Controls.Where(p_objControl => p_objControl.DataMember != null && p_objControl.Visible))
            {
                object l_objOwner;
                PropertyInfo l_objProperty = Member(p_objWindow.Applet, l_objControl.DataMember, out l_objOwner);
                if (l_objProperty != null && l_objProperty.CanWrite)
                {
                    l_objProperty.SetValue(l_objOwner, ConvertTo(l_objControl.Value, l_objProperty.PropertyType));
                }
            }
        }

        /// <summary>
        /// Every open window shows its components' values again.
        /// </summary>
        private void Display()
        {
            foreach (AppletWindow l_objWindow in m_lstWindows)
            {
                foreach (Control l_objControl in l_objWindow.Controls)
                {
                    object l_objOwner = null;
                    PropertyInfo l_objProperty = l_objControl.DataMember == null ? null : Member(l_objWindow.Applet, l_objControl.DataMember, out l_objOwner);
                    if (l_objProperty != null)
                    {
                        object l_objValue = l_objProperty.GetValue(l_objOwner);
                        l_objControl.SetText(l_objValue is bool ? ((bool)l_objValue ? "true" : "false") : Converter.CastToString(l_objValue));
                    }
                    if (l_objControl is Grid)
                    {
                        FillGrid(l_objWindow, (Grid)l_objControl);
                    }
                }
            }
        }

        private void FillGrid(AppletWindow p_objWindow, Grid p_objGrid)
        {
            p_objGrid.Rows.Clear();
            p_objGrid.State.DataSource = p_objWindow.Applet.CompList.GetByID(p_objGrid.DataSource);
            p_objGrid.State.DeletedKeys.Clear();
            IEnumerable l_objItems = p_objGrid.State.DataSource as IEnumerable;
            if (l_objItems != null)
            {
                foreach (object l_objItem in l_objItems)
                {
                    GridRow l_objRow = new GridRow { Key = FieldValue(l_objItem, p_objGrid.KeyField) };
                    foreach (GridColumn l_objColumn in p_objGrid.Columns)
                    {
                        l_objRow.Cells[l_objColumn.ID] = new GridCell { Value = FieldValue(l_objItem, l_objColumn.Field) };
                    }
                    p_objGrid.Rows.Add(l_objRow);
                }
            }
            GridRow l_objSelected = FindRow(p_objGrid, Converter.CastToString(p_objGrid.State.SelectedKey));
            p_objGrid.State.SelectedRows.Clear();
            p_objGrid.State.SelectedKey = l_objSelected == null ? null : l_objSelected.Key;
            if (l_objSelected != null)
            {
                p_objGrid.State.SelectedRows.Add(l_objSelected);
            }
        }

        private static GridRow FindRow(Grid p_objGrid, string p_sKey)
        {
            return p_objGrid.Rows.FirstOrDefault(p_objRow => Converter.CastToString(p_objRow.Key) == p_sKey);
        }

        private static object FieldValue(object p_objItem, string p_sField)
        {
            PropertyInfo l_objProperty = p_objItem.GetType().GetProperty(p_sField);
            return l_objProperty == null ? null : l_objProperty.GetValue(p_objItem);
        }

        /// <summary>
        /// The property that a data member (CompListId.Property.Property) names, and its owner.
        /// </summary>
        private static PropertyInfo Member(VisualApplet p_objApplet, string p_sDataMember, out object p_objOwner)
        {
            string[] l_arrParts = p_sDataMember.Split('.');
            p_objOwner = p_objApplet.CompList.GetByID(l_arrParts[0]);
            PropertyInfo l_objProperty = null;
            for (int l_iIndex = 1; l_iIndex < l_arrParts.Length && p_objOwner != null; l_iIndex++)
            {
                l_objProperty = p_objOwner.GetType().GetProperty(l_arrParts[l_iIndex]);
                if (l_objProperty == null || l_iIndex == l_arrParts.Length - 1)
                {
                    break;
                }
                p_objOwner = l_objProperty.GetValue(p_objOwner);
            }
            return p_objOwner == null ? null : l_objProperty;
        }

        private static bool Fits(MethodInfo p_objMethod, object[] p_objArgs, bool p_bSameTypes)
        {
            ParameterInfo[] l_arrParameters = p_objMethod.GetParameters();
            for (int l_iIndex = 0; l_iIndex < p_objArgs.Length; l_iIndex++)
            {
                Type l_objType = l_arrParameters[l_iIndex].ParameterType;
                object l_objArg = p_objArgs[l_iIndex];
                bool l_bFits = p_bSameTypes ? l_objArg != null && l_objType.IsInstanceOfType(l_objArg)
                    : l_objType != typeof(int) || l_objArg is int || Regex.IsMatch(Convert.ToString(l_objArg) ?? "", "^\\s*-?\\d+\\s*$");
                if (!l_bFits)
                {
                    return false;
                }
            }
            return true;
        }

        private static object ConvertTo(object p_objValue, Type p_objType)
        {
            if (p_objType == typeof(int))
            {
                return Converter.CastToInt(p_objValue);
            }
            if (p_objType == typeof(bool))
            {
                return p_objValue is bool ? p_objValue : Converter.CastToString(p_objValue) == "true";
            }
            if (p_objType == typeof(string))
            {
                return Converter.CastToString(p_objValue) ?? NullDefault.StringDefault;
            }
            return p_objValue;
        }

        #endregion

        #region Actions

        /// <summary>
        /// Runs one of the user's actions, as the host reads them: node ID click|expand, menu ID
        /// HANDLER, set CONTROL VALUE, click HANDLER, answer BUTTON, grid GRID select|delete|edit KEY,
        /// grid GRID order KEY KEY..., cancel, show.
        /// </summary>
        public Result Execute(string p_sLine)
        {
            string[] l_arrWords = p_sLine.Trim().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            Result l_objResult = Result.Success;
            AppletWindow l_objWindow = TopWindow;
            if (l_arrWords.Length == 0)
            {
                return l_objResult;
            }
            if (l_objWindow == null)
            {
                l_objResult += Failure("No window is open.");
            }
            else if (l_arrWords[0] == "show")
            {
                Describe(l_objWindow);
            }
            else if (l_arrWords[0] == "answer" && l_arrWords.Length == 2)
            {
                l_objResult += Answer(l_arrWords[1]);
            }
            else if (MessageBox != null)
            {
                l_objResult += Failure("A message box waits for an answer: " + string.Join(" or ", MessageBox.ButtonTexts) + ".");
            }
            else if (l_arrWords[0] == "node" && l_arrWords.Length == 3)
            {
                l_objResult += OnNode(l_objWindow, l_arrWords[1], l_arrWords[2]);
            }
            else if (l_arrWords[0] == "menu" && l_arrWords.Length == 3)
            {
                l_objResult += OnMenu(l_objWindow, l_arrWords[1], l_arrWords[2]);
            }
            else if (l_arrWords[0] == "set" && l_arrWords.Length >= 2)
            {
                Control l_objControl = l_objWindow.FindControl(l_arrWords[1]);
                if (l_objControl == null || !l_objControl.Visible || !l_objControl.Enabled)
                {
                    l_objResult += Failure("No control " + l_arrWords[1] + " to set.");
                }
                else
                {
                    l_objControl.SetText(string.Join(" ", l_arrWords.Skip(2)));
                }
            }
            else if (l_arrWords[0] == "click" && l_arrWords.Length == 2)
            {
                Control l_objControl = l_objWindow.Controls.FirstOrDefault(p_objControl => p_objControl.OnClick == l_arrWords[1] && p_objControl.Visible && p_objControl.Enabled);
                if (l_objControl == null)
                {
                    l_objResult += Failure("No control calls " + l_arrWords[1] + ".");
                }
                else
                {
                    if (l_objControl is CheckBox)
                    {
                        ((CheckBox)l_objControl).Checked = !((CheckBox)l_objControl).Checked;
                    }
                    l_objResult += Run(l_objWindow, l_arrWords[1]);
                }
            }
            else if (l_arrWords[0] == "grid" && l_arrWords.Length >= 4)
            {
                l_objResult += OnGrid(l_objWindow, l_arrWords[1], l_arrWords[2], l_arrWords.Skip(3).ToArray());
            }
            else if (l_arrWords[0] == "cancel" && l_objWindow.IsModal)
            {
                l_objResult += Act(l_objWindow, () => CloseWindow(l_objWindow.Applet, false, new object[0]));
            }
            else
            {
                l_objResult += Failure("Unknown action: " + p_sLine.Trim());
            }
            return Report(l_objResult);
        }

        private Result Answer(string p_sButton)
        {
            CmdShowMessageBox l_objBox = MessageBox;
            if (l_objBox == null || !l_objBox.ButtonTexts.Contains(p_sButton))
            {
                return Failure("No message box takes the answer " + p_sButton + ".");
            }
            MessageBox = null;
            VisualApplet l_objApplet = (VisualApplet)l_objBox.Delegate.Target;
            return Act(l_objApplet.Window, () => l_objBox.Delegate(p_sButton));
        }

        private Result OnNode(AppletWindow p_objWindow, string p_sNodeID, string p_sAction)
        {
            Tree l_objTree = p_objWindow.Controls.OfType<Tree>().FirstOrDefault();
            TreeNodeWeb l_objNode = l_objTree == null ? null : l_objTree.Root.Find(p_sNodeID);
            if (l_objNode == null)
            {
                return Failure("No node " + p_sNodeID + " in the top window.");
            }
            l_objTree.State.ActionNodeId = p_sNodeID;
            if (p_sAction == "click")
            {
                return Run(p_objWindow, l_objTree.OnClick);
            }
            if (p_sAction != "expand")
            {
                return Failure("Unknown node action " + p_sAction + ".");
            }
            if (l_objNode.HasNoMoreNodes && l_objNode.Children.Count == 0)
            {
                Write("node " + p_sNodeID + " has no children");
                return Result.Success;
            }
            Result l_objResult = l_objNode.IsLoaded ? Result.Success : Run(p_objWindow, l_objTree.OnExpand);
            foreach (TreeNodeWeb l_objChild in l_objNode.Children)
            {
                Write("  " + l_objChild.ID + " \"" + l_objChild.Text + "\"");
            }
            return l_objResult;
        }

        private Result OnMenu(AppletWindow p_objWindow, string p_sNodeID, string p_sHandler)
        {
            Tree l_objTree = p_objWindow.Controls.OfType<Tree>().FirstOrDefault();
            TreeNodeWeb l_objNode = l_objTree == null ? null : l_objTree.Root.Find(p_sNodeID);
            MenuCommand l_objCommand = l_objNode == null ? null : l_objNode.Menu.FirstOrDefault(p_objCommand => p_objCommand.Handler == p_sHandler);
            if (l_objCommand == null || !User.HasAccess(l_objCommand.ViewAccessId))
            {
                return Failure("The menu of node " + p_sNodeID + " offers no " + p_sHandler + ".");
            }
            l_objTree.State.ActionNodeId = p_sNodeID;
            return Run(p_objWindow, p_sHandler);
        }

        private Result OnGrid(AppletWindow p_objWindow, string p_sGridID, string p_sAction, string[] p_arrKeys)
        {
            Grid l_objGrid = p_objWindow.FindControl(p_sGridID) as Grid;
            GridRow l_objRow = l_objGrid == null ? null : FindRow(l_objGrid, p_arrKeys[0]);
            if (l_objGrid == null || !l_objGrid.Visible || l_objRow == null)
            {
                return Failure("No grid " + p_sGridID + " with a row " + p_arrKeys[0] + ".");
            }
            switch (p_sAction)
            {
                case "select":
                    l_objGrid.State.SelectedKey = l_objRow.Key;
                    l_objGrid.State.SelectedRows.Clear();
                    l_objGrid.State.SelectedRows.Add(l_objRow);
                    return Result.Success;
                case "delete":
                    l_objGrid.State.DeletedKeys.Clear();
                    l_objGrid.State.DeletedKeys.Add(l_objRow.Key);
                    return Run(p_objWindow, l_objGrid.OnDelete);
                case "edit":
                    return Run(p_objWindow, l_objGrid.OnEdit, l_objRow.Key);
                case "order":
                    if (p_arrKeys.Length != l_objGrid.Rows.Count || p_arrKeys.Distinct().Count(p_sKey => FindRow(l_objGrid, p_sKey) != null) != l_objGrid.Rows.Count)
                    {
                        return Failure("Name each row of " + p_sGridID + " once to rearrange it.");
                    }
                    return Act(p_objWindow, () =>
                    {
                        foreach (object l_objItem in (IEnumerable)l_objGrid.State.DataSource)
                        {
                            string l_sKey = Converter.CastToString(FieldValue(l_objItem, l_objGrid.KeyField));
                            l_objItem.GetType().GetProperty(l_objGrid.OrderField).SetValue(l_objItem, Array.IndexOf(p_arrKeys, l_sKey) + 1);
                        }
                        return p_objWindow.Applet.GridRearrangeClosed(l_objGrid.State);
                    });
                default:
                    return Failure("Unknown grid action " + p_sAction + ".");
            }
        }

        /// <summary>
        /// Runs the applet's handler as an action of the window.
        /// </summary>
        private Result Run(AppletWindow p_objWindow, string p_sHandler, params object[] p_objArgs)
        {
            MethodInfo l_objMethod = p_sHandler == null ? null : p_objWindow.Applet.GetType().GetMethods()
                .FirstOrDefault(p_objMethod => p_objMethod.Name == p_sHandler && p_objMethod.GetParameters().Length == p_objArgs.Length);
            if (l_objMethod == null)
            {
                return Failure("The applet has no handler " + p_sHandler + ".");
            }
            return Act(p_objWindow, () => Invoke(p_objWindow.Applet, l_objMethod, p_objArgs));
        }

        /// <summary>
        /// An action of a window: its bound controls are written into their components, the work
        /// runs, then every open window shows its components' values again.
        /// </summary>
        private Result Act(AppletWindow p_objWindow, Func<Result> p_fnWork)
        {
            foreach (Control l_objControl in p_objWindow.Controls)
            {
                l_objControl.ValidationMessage = null;
            }
            WriteBack(p_objWindow);
            Result l_objResult;
            try
            {
                l_objResult = p_fnWork();
            }
            catch (Exception l_objException)
            {
                l_objResult = Failure("The action failed: " + ((l_objException as TargetInvocationException) == null ? l_objException : l_objException.InnerException));
            }
            Display();
            return l_objResult;
        }

        private static Result Invoke(VisualApplet p_objApplet, MethodInfo p_objMethod, object[] p_objArgs)
        {
            return (Result)p_objMethod.Invoke(p_objApplet, p_objArgs) ?? Result.Success;
        }

        #endregion

        #region Output

        /// <summary>
        /// Prints the window's controls and their values.
        /// </summary>
        public void Describe(AppletWindow p_objWindow)
        {
            Write("window " + Path.GetFileName(p_objWindow.Url) + (p_objWindow.Title == null ? "" : " \"" + p_objWindow.Title + "\":"));
            foreach (Control l_objControl in p_objWindow.Controls)
            {
                string l_sLine = "  " + l_objControl.ID + " (" + l_objControl.GetType().Name
                    + (l_objControl.Visible ? "" : ", hidden") + (l_objControl.Enabled ? "" : ", disabled") + (l_objControl.Required ? ", required" : "")
                    + (l_objControl.OnClick == null ? "" : ", calls " + l_objControl.OnClick) + ")";
                if (l_objControl is DropDownBox)
                {
                    l_sLine += " = " + l_objControl.Value + " of [" + string.Join(", ", ((DropDownBox)l_objControl).Items.Select(p_objItem => p_objItem.Value + " " + p_objItem.Text)) + "]";
                }
                else if (l_objControl is EditBox || l_objControl is CheckBox || l_objControl is Container)
                {
                    l_sLine += " = " + l_objControl.Value;
                }
                Write(l_sLine + (l_objControl.ValidationMessage == null ? "" : "  <- " + l_objControl.ValidationMessage));
                if (l_objControl is Grid)
                {
                    foreach (GridRow l_objRow in ((Grid)l_objControl).Rows)
                    {
                        Write("    row " + l_objRow.Key + ": " + string.Join(", ", l_objRow.Cells.Select(p_objCell => p_objCell.Key + "=" + p_objCell.Value.Value)));
                    }
                }
                else if (l_objControl is Tree)
                {
                    DescribeNode(((Tree)l_objControl).Root, "    ");
                }
            }
        }

        private void DescribeNode(TreeNodeWeb p_objNode, string p_sIndent)
        {
            Write(p_sIndent + p_objNode.ID + " \"" + p_objNode.Text + "\"" + (p_objNode.HasNoMoreNodes || p_objNode.IsLoaded ? "" : " +"));
            foreach (TreeNodeWeb l_objChild in p_objNode.Children)
            {
                DescribeNode(l_objChild, p_sIndent + "  ");
            }
        }

        private Result Report(Result p_objResult)
        {
            foreach (string l_sMessage in p_objResult.Messages)
            {
                Write("error: " + l_sMessage);
            }
            return p_objResult;
        }

        private static Result Failure(string p_sMessage)
        {
            return new Result(typeof(ApplicationServer), 1, ResultSeverity.Error, p_sMessage);
        }

        #endregion
    }
}
