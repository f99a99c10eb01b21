/*
 * Drives a web page that shows usage estimation setup as a tree of estimate rule groups and rules,
 * with a detail pane that swaps user controls as nodes are clicked. Tree node IDs carry the keys:
 * a two-letter prefix (EG, ER or DE) plus a number, joined by underscores to the parent's full ID,
 * and GetEstimationKeys parses the first segment back so each handler can find the group or rule
 * it acts on. Four components created in SetDefaultValues and kept in CompList are shared state
 * that the loaders fill and later steps read. Create and edit actions open child applets whose
 * close callbacks reset the affected node and reload its children through LoadChildGroupNodes.
 * Deletes confirm through a message box, remove the database record, renumber calculation orders
 * and rebuild the parent branch.
 */
using System;
using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Events;

namespace Welririx.MeterManagement.Water
{
    /// <Summary>
    /// Logic tier for ManageUsageEstimateSetup Form
    /// </Summary>
    /// 
    public class ManageUsageEstimationSetupApplet : VisualApplet
    {

        /// <summary>
        /// Keys parsed from a tree node ID by GetEstimationKeys. Fields the parse does not set keep
        /// their struct default, so a group node leaves RuleKey at zero and a rule node leaves
        /// GroupKey at zero.
        /// </summary>
        public struct EstimationKeys
        {
            /// <summary>
            /// Group key taken from an EG or DE node, or 1 for the root and for any ID without a
            /// known prefix.
            /// </summary>
            public int GroupKey;
            /// <summary>
            /// Rule key, set only when the first segment starts with ER.
            /// </summary>
            public int RuleKey;
            /// <summary>
            /// Number of underscore-separated segments in the node ID, so "Root" gives 1,
            /// "EG5_Root" gives 2 and "ER12_EG5_Root" gives 3; OnClickCreateGroup treats 1 as the
            /// root.
            /// </summary>
            public int NODELevel;
            /// <summary>
            /// One of "EstimateGroup", "EstimateRule", the value of m_DEFAULT, or
            /// NullDefault.StringDefault for the root; OnClickNode, OnClickEditGroup and
            /// OnExpandNode branch on it.
            /// </summary>
            public string NodeType;

        }
        #region Properties

        /// <summary>
        /// Define the location of the User Control
        /// </summary>
        protected override string PageUrl
        {
            // Joins the base PagePath with m_Page; InitView hands the result to SetViewPage.
            get { return PagePath + m_Page; }
        }

        #endregion

        #region Monikers
        /// <summary>
        /// Monikers for NewComponent. SetDefaultValues uses the setup, rule group, rule and rule
        /// collection monikers for the shared CompList entries; the rule group collection and setup
        /// collection monikers are only used for fresh instances inside single methods, and
        /// UpdateCalculationOrder also makes a fresh rule collection.
        /// </summary>
        private const string m_USAGEESTIMATIONSETUPMoniker = "Welririx.MeterManagement.Water.UsageEstimationSetup";
        private const string m_USAGEESTIMATIONSETUPSMoniker = "Welririx.MeterManagement.Water.UsageEstimationSetupCollection";
        private const string m_ESTIMATERULEGROUPSMoniker = "Welririx.MeterManagement.Water.UsageEstimateRuleGroupCollection";
        private const string m_USAGEESTIMATERULEGROUPMoniker = "Welririx.MeterManagement.Water.UsageEstimateRuleGroup";
        private const string m_USAGEESTIMATERULESMoniker = "Welririx.MeterManagement.Water.UsageEstimateRuleCollection";
        private const string m_USAGEESTIMATERULEMoniker = "Welririx.MeterManagement.Water.UsageEstimateRule";

        #endregion

        #region Applet Monikers

        /// <summary>
        /// Child applets opened through CallChildApplet: the setup applet from the root menu, the
        /// group applet for creating and editing groups and the Default node, and, in spite of its
        /// Moniker suffix, m_CREATEUSAGEESTIMATERULEMoniker names the rule applet.
        /// </summary>
        private const string m_USAGEESTIMATIONSETUPApplet = "Welririx.MeterManagement.Water.WaterMeterUsageEstimationSetupApplet";
        private const string m_CREATEUSAGEESTIMATIONGROUPApplet = "Welririx.MeterManagement.Water.WaterMeterUsageEstimationRuleGroupApplet";
        private const string m_CREATEUSAGEESTIMATERULEMoniker = "Welririx.MeterManagement.Water.WaterMeterUsageEstimationRuleApplet";

        #endregion
        #region Variables

        /// <summary>
        /// Page and user control paths are relative; PageUrl and SwapPageInContainer put PagePath
        /// in front of them.
        /// </summary>
        private const string m_Page = "/ManageWaterUsageEstimateSetup.aspx";
        /// <summary>
        /// OnClickNode shows it for the root or any node whose ID has no known prefix, after the
        /// setup record is reloaded.
        /// </summary>
        private const string m_USAGEESTIMATIONSETUPUserControl = "/WaterMeterUsageEstimateSetup.ascx"; //filled when node of the tree is clicked
        /// <summary>
        /// Swapped in after each create, edit or delete completes, so the pane no longer shows the
        /// changed item.
        /// </summary>
        private const string m_BLANKPage = "/WaterMeterUsageEstimateSetupBlank.ascx"; //blank user control
        /// <summary>
        /// Shown by RenderGroup for group nodes and by RenderDefault for Default nodes, the latter
        /// with the rule grid hidden.
        /// </summary>
        private const string m_ESTIMATERULEGROUPUserControl = "/WaterMeterUsageEstimateRuleGroup.ascx";
        /// <summary>
        /// Shown by RenderRule for ER nodes.
        /// </summary>
        private const string m_ESTIMATERULEUserControl = "/WaterMeterUsageEstimateRule.ascx";
        /// <summary>
        /// CompList IDs under which SetDefaultValues registers the shared setup, rule group, rule
        /// and rule collection components; every GetByID in the class uses one of these four.
        /// </summary>
        private const string m_ESTIMATESETUP = "UsageEstimationSetup";
        private const string m_USAGEESTIMATERULEGROUP = "UsageEstimateRuleGroup";
        private const string m_USAGEESTIMATERULE = "UsageEstimateRule";
        private const string m_USAGEESTIMATERULES = "UsageEstimateRules";
        /// <summary>
        /// ID of the tree control that every tree command and GetNodeIDForSelectedNode target.
        /// </summary>
        private const string m_TREEControl = "trRateTableSetupTree";
        /// <summary>
        /// SwapPageInContainer replaces the view inside this container.
        /// </summary>
        private const string m_NODEDETAILContainer = "uccDetailInfo"; //Container for node details- Reading Estimate Setup
        private const string m_EBDEFAULTCYCLEROUTEEditBox = "ebDefaultCycleRoute";
        private const string m_EBDEFAULTSINGLECYCLEROUTEEditBox = "ebDefaultSingleCycleRoute";
        private const string m_EBDEFAULTNONCYCLEREADGROUPEditBox = "ebDefaultNonCycleReadGroup";
        private const string m_EBDEFAULTEXCHRULEGROUPEditBox = "ebDefaultExchRuleGroup";
        /// <summary>
        /// Rule grid ID: OnDeleteRule reads its state to find the deleted key, and RenderDefault
        /// hides it.
        /// </summary>
        private const string ESTIMATIONRULEGrid = "grdEstimationRule";
        /// <summary>
        /// Serves as the group ID of the auto-created default group, the NodeType of DE nodes, the
        /// display name of the Default tree node and the rule ID set by SetDefaultNodeValue;
        /// CreateEstimationRuleGroupNodeContextMenu compares node names with it to withhold the
        /// delete command.
        /// </summary>
        private const string m_DEFAULT = "Default";

        /// <summary>
        /// Range of result codes assigned to this class: 620300 - 620349
        /// </summary>
        public struct ResultCodesApplet
        {

            /// <summary>
            /// A null component was read from the database
            /// </summary>
            /// 
            public const long NULLComponent = 0L; ///IDS_*NULLCOMPONENT*
        
            /// <summary>
            /// A null treestate is retrieved from the tree node.
            /// </summary>
            /// 
            public const long NOTreeState = 1L; ///IDS_*NOTREESTATE*

            /// <summary>
            /// Failed cannot load component into database
            /// </summary>
            /// 
            public const long FAILEDLoad = 2L;

            /// 
            /// Failed either operation component into database
            public const long FAILEDOperation = 3L;
        }

        #endregion

        #region Override Methods

        /// <summary>
        /// Set Default Component pgDetail Values.
        /// </summary>
        /// <returns></returns>
        protected override Result SetDefaultValues()
        {
            Result l_objResult = Result.Success;

            //make the Base Class intialize its defaults
            l_objResult += base.SetDefaultValues();

            // The four components are created only when the base defaults succeed, and each is
            // registered under its CompList ID so later handlers reach the same instances by ID
            // rather than creating their own.
            if (l_objResult.IsSuccess)
            {
                //Setup the Estimation Setup
                IUsageEstimationSetup l_objUsageEstimationSetup = base.NewComponent(m_USAGEESTIMATIONSETUPMoniker, this.CurrentUser) as IUsageEstimationSetup;
                // A NewComponent result that is null or not of the expected interface is skipped
                // without an error, so the gap only shows when a later method looks that ID up.
                if (l_objUsageEstimationSetup != null)
                {
                    CompList.Add(l_objUsageEstimationSetup, m_ESTIMATESETUP);
                }

                //Estimation Rule Group
                IUsageEstimateRuleGroup l_objUsageEstimateRuleGrp = base.NewComponent(m_USAGEESTIMATERULEGROUPMoniker, this.CurrentUser) as IUsageEstimateRuleGroup;
                if (l_objUsageEstimateRuleGrp != null)
                {
                    CompList.Add(l_objUsageEstimateRuleGrp, m_USAGEESTIMATERULEGROUP);
                }


                // The single rule is the working copy for rule loads, rule deletes and the values
                // built for the Default node.
                IUsageEstimateRule l_objEstimateRule = base.NewComponent(m_USAGEESTIMATERULEMoniker, this.CurrentUser) as IUsageEstimateRule;
                if (l_objEstimateRule != null)
                {
                    CompList.Add(l_objEstimateRule, m_USAGEESTIMATERULE);
                }

                //Estimation Rules
                IUsageEstimateRuleCollection l_objUsageEstimateRules = base.NewComponent(m_USAGEESTIMATERULESMoniker, this.CurrentUser) as IUsageEstimateRuleCollection;
                if (l_objUsageEstimateRules != null)
                {
                    CompList.Add(l_objUsageEstimateRules, m_USAGEESTIMATERULES);
                }
            }

            return l_objResult;
        }

        /// <summary>
        /// Cleans up the state settings when the applet has completed.
        /// </summary>
        protected override void CleanUpStateSettings()
        {
            //make the Base Class dispose its defaults
            base.CleanUpStateSettings();
        }

        public override Result InitView()
        {
            Result l_objResult = Result.Success;

            // Without the access right no view page is set, yet the method still returns success.
            if (this.CurrentUser.HasAccess(
                9746)) //ChangeUsageEstimateSetup
            {

                //if the user does have access then set the page

                l_objResult += base.SetViewPage(this.PageUrl);

            }
            return l_objResult;
        }

        protected override Result InitialLoad()
        {
            Result l_objResult = Result.Success;
            // Base loading runs first and every later step is skipped once the accumulated result
            // is no longer a success.
            l_objResult += base.InitialLoad();

            if (l_objResult.IsSuccess)
            {
                //Set the tab title
                l_objResult += base.SetViewTabTitle("Usage Estimate Setup");

                // The setup record is loaded before the tree is built because tree building may
                // call CreateSetup, which writes default group keys into that same shared setup
                // component and adds it.
                if (l_objResult.IsSuccess)
                {
                    l_objResult += LoadUsageEstimationSetup();
                }

                if (l_objResult.IsSuccess)
                {
                    l_objResult += LoadReadingEstimationSetupTree();
                }
            }
            return l_objResult;
        }

        public override Result GridRearrangeClosed(params object[] args)
        {
            // Receives the grid state as args[0], saves the calculation orders it carries, then
            // resets and reloads the selected node's branch.
            Result l_objResult = Result.Success;
            l_objResult += base.GridRearrangeClosed(args);

            if (l_objResult.IsSuccess)
            {
                string l_sCurrentNode = NullDefault.StringDefault;
               
                Welririx.MeterManagement.Water.ManageUsageEstimationSetupApplet.EstimationKeys l_objTreeKeys = new ManageUsageEstimationSetupApplet.EstimationKeys();
                // An explicit cast, so an args[0] of another type throws InvalidCastException
                // instead of reaching the null check; an empty args array throws
                // IndexOutOfRangeException.
                GridState l_objGridState = (GridState)args[0];

                if (l_objGridState != null)
                {
                    // Two separate collections are filled from the same grid data source, the
                    // second through CopyFrom with the false flag; orders are read from the second
                    // and written into the first.
                    IUsageEstimateRuleCollection l_objUsageRule = ServerApplication.NewComponent<IUsageEstimateRuleCollection>(this.CurrentUser);
                    IUsageEstimateRuleCollection l_objUsageRuleTemp = ServerApplication.NewComponent<IUsageEstimateRuleCollection>(this.CurrentUser);

                    if (l_objUsageRule != null && l_objUsageRuleTemp != null)
                    {

                        l_objResult += l_objUsageRule.CopyFrom(l_objGridState.DataSource as IUsageEstimateRuleCollection);
                        l_objResult += l_objUsageRuleTemp.CopyFrom(l_objGridState.DataSource as IUsageEstimateRuleCollection, false);

                        // For each rule, every temp rule with the same UsageEstimateRuleID hands
                        // over its CalculationOrder, so with duplicate IDs the last match wins;
                        // the rule is then passed to UpdateEstimateRules whether or not a match
                        // was found.
                        foreach (IUsageEstimateRule l_objItem in l_objUsageRule)
                        {
                            foreach (IUsageEstimateRule l_objItemTemp in l_objUsageRuleTemp)
                            {

                                // Matching is by the rule's ID text, not by its numeric key.
                                if (l_objItem.UsageEstimateRuleID == l_objItemTemp.UsageEstimateRuleID)
                                {
                                    l_objItem.CalculationOrder = l_objItemTemp.CalculationOrder;
                                }
                            }
                            //Update Estimate rule info in the database
                            l_objResult += UpdateEstimateRules(l_objItem, l_objItem.CalculationOrder);
                        }

                        //get current node id 
                        l_objResult += GetNodeIDForSelectedNode(out l_sCurrentNode);
                        // Reloading waits until all orders have been written, so the rebuilt
                        // branch reads the saved values.
                        if (l_objResult.IsSuccess)
                        {

                            l_objResult += GetEstimationKeys(l_sCurrentNode, out l_objTreeKeys);
                        }

                        if (l_objResult.IsSuccess)
                        {
                            // "Current" makes ResetNode reset the selected node itself instead of
                            // its parent, then recount its children.
                            l_objResult += ResetNode(l_sCurrentNode, "Current");
                        }

                        if (l_objResult.IsSuccess)
                        {
                            // LoadChildGroupNodes re-adds subgroup nodes and, for any node other
                            // than Root, the group's rules and its Default node.
                            l_objResult += LoadChildGroupNodes(l_objTreeKeys.GroupKey, l_sCurrentNode);
                        }
                    }
                    else
                    {
                        l_objResult += new Result(this,
                                                  ResultCodesApplet.NULLComponent,
                                                  ResultSeverity.Error,
                                                  "Null Component Estimation Rule collection in GridRearrangeClosed().");
                    }
                }
                else
                {
                    l_objResult += new Result(this,
                                              ResultCodesApplet.NULLComponent,
                                              ResultSeverity.Error,
                                              "Null GridState in GridRearrangeClosed().");
                }
            }
            else
            {
                // Reached when the base handler failed; its errors are already in the result and a
                // NULLComponent entry is added on top.
                l_objResult += new Result(this,
                                          ResultCodesApplet.NULLComponent,
                                          ResultSeverity.Error,
                                          "Base method error GridRearrange in GridRearrangeClosed().");
            }

            return l_objResult;

        }

        #endregion
        #region Methods

        #region On Events
        /// <summary>
        /// Event- Function fired when a TreeNode is clicked
        /// </summary>
        /// <returns></returns>
        public Result OnClickNode()
        {
            //wrap all processing in a Result object
            Result l_objResult;

            //instantiate Result
            l_objResult = Result.Success;

            //Variables to store the Tree Keys
            Welririx.MeterManagement.Water.ManageUsageEstimationSetupApplet.EstimationKeys l_objTreeKeys = new Welririx.MeterManagement.Water.ManageUsageEstimationSetupApplet.EstimationKeys();
            string l_sSelectedNode = NullDefault.StringDefault;

            //get the selected node id
            l_objResult += GetNodeIDForSelectedNode(out l_sSelectedNode);

            if (l_objResult.IsSuccess)
            {
                //Get Estimation rule group and rule keys cotained in Node Name
                l_objResult += GetEstimationKeys(l_sSelectedNode, out l_objTreeKeys);

                if (l_objResult.IsSuccess)
                {
                    // NodeType comes from the ID prefix: EG shows the group page with its rules,
                    // ER shows the rule page, DE shows the group page prepared as the Default
                    // rule, and Root or an unknown prefix falls to default and reloads the setup
                    // page. Example: "ER12_EG5_Root" renders rule 12.
                    switch (l_objTreeKeys.NodeType)
                    {
                        case "EstimateGroup": //estimation rule group -- call function to render control

                            // GroupKey of an EG node, e.g. 5 for "EG5_Root"; RenderGroup loads the
                            // group and then its rules.
                            l_objResult += RenderGroup(l_objTreeKeys.GroupKey);
                            break;

                        case "EstimateRule": //estimation rule group -- call function to render control

                            l_objResult += RenderRule(l_objTreeKeys.RuleKey);
                            break;

                        case m_DEFAULT: //default estimation rule group -- call function to render control

                            // For a DE node the number after the prefix is the group key, since
                            // LoadEstimateRule builds Default node IDs from the group key.
                            l_objResult += RenderDefault(l_objTreeKeys.GroupKey);
                            break;

                        default:

                            // The setup record is refreshed before its control is swapped in, so
                            // the pane shows the current database values.
                            l_objResult += LoadUsageEstimationSetup();
                            if (l_objResult.IsSuccess)
                            {
                                l_objResult += SwapPageInContainer(m_USAGEESTIMATIONSETUPUserControl);
                            }

                            break;
                    }

                }
            }

            return l_objResult;
        }

        /// <summary>
        /// Fires when user click OnClickCreateGroup from context menu.
        /// 1. Call ChildApplet for i.e WaterMeterUsageEstimationRuleGroupApplet
        /// 2. Validate node clicked on and retrieve the estimateRuleGroupKey using GetNodeIDForSelectedNode function
        ///  2.1 Call the child applet passing the ruleGroupKey
        /// </summary>
        /// <returns></returns>
        public Result OnClickCreateGroup()
        {
            Result l_objResult;
            l_objResult = Result.Success;

            string l_sSelectedNode = NullDefault.StringDefault;

            //Variables to store the Tree Keys
            Welririx.MeterManagement.Water.ManageUsageEstimationSetupApplet.EstimationKeys l_objTreeKeys = new Welririx.MeterManagement.Water.ManageUsageEstimationSetupApplet.EstimationKeys();

            //get the selected node id
            l_objResult += GetNodeIDForSelectedNode(out l_sSelectedNode);

            //Get Estimation key
            if (l_objResult.IsSuccess)
            {

                //Get Estimation rule group and rule keys cotained in Node Name
                l_objResult += GetEstimationKeys(l_sSelectedNode, out l_objTreeKeys);

                // A level of 1 means a single-segment ID such as "Root", so 1 is passed as the
                // key, the same parent key LoadReadingEstimationSetupTree uses for top-level
                // groups; deeper nodes pass their parsed GroupKey, e.g. "EG5_Root" passes 5. The
                // applet receives the value 1 first and the key second. Create Estimation Rule
                // Group is only offered in the root and group menus.
                if (l_objTreeKeys.NODELevel == 1)
                {
                    l_objResult += CallChildApplet(
                        m_CREATEUSAGEESTIMATIONGROUPApplet,
                        new EventDelegate(OnCloseCreateEditGroup),
                        1, //Construction mode -- Add
                        1  //Key -- 
                        );
                }
                else
                {
                    // The new group's parent is the selected group; OnCloseCreateEditGroup reloads
                    // that node's children when the applet reports "Create".
                    l_objResult += CallChildApplet(
                                       m_CREATEUSAGEESTIMATIONGROUPApplet,
                                       new EventDelegate(OnCloseCreateEditGroup),
                                       1, //Construction mode -- Add
                                       l_objTreeKeys.GroupKey //Key -- 
                                       );
                }
            }

            return l_objResult;

        }

        /// <summary>
        /// Fires when user click OnClickEditGroup from context menu.
        /// 1. Call ChildApplet for i.e WaterMeterUsageEstimationRuleGroupApplet
        /// 2. Validate node clicked on and retrieve the estimateRuleGroupKey using GetNodeIDForSelectedNode function
        ///  2.1 Call the child applet passing the ruleGroupKey
        /// </summary>
        /// <returns></returns>
        public Result OnClickEditGroup()
        {
            Result l_objResult;
            l_objResult = Result.Success;

            string l_sSelectedNode = NullDefault.StringDefault;

            //Variables to store the Tree Keys
            Welririx.MeterManagement.Water.ManageUsageEstimationSetupApplet.EstimationKeys l_objTreeKeys = new Welririx.MeterManagement.Water.ManageUsageEstimationSetupApplet.EstimationKeys();

            //get the selected node id
            l_objResult += GetNodeIDForSelectedNode(out l_sSelectedNode);

            //Get Estimation key
            if (l_objResult.IsSuccess)
            {

                //Get Estimation rule group and rule keys cotained in Node Name
                l_objResult += GetEstimationKeys(l_sSelectedNode, out l_objTreeKeys);

                if (l_objResult.IsSuccess)
                {
                    // The Default node's Edit Default Rule item also routes here: for it the
                    // applet gets the group key and the NodeType text as its second argument,
                    // while a regular group node passes 1 in that position. Both paths close
                    // through OnCloseCreateEditGroup.
                    if (l_objTreeKeys.NodeType == m_DEFAULT)
                    {
                        l_objResult += CallChildApplet(
                            m_CREATEUSAGEESTIMATIONGROUPApplet,
                            new EventDelegate(OnCloseCreateEditGroup),
                            l_objTreeKeys.GroupKey, //ruleGroupKey 
                            Converter.CastToString(l_objTreeKeys.NodeType)  //Construction mode -- Edit
                            );
                    }
                    else
                    {
                        l_objResult += CallChildApplet(
                                     m_CREATEUSAGEESTIMATIONGROUPApplet,
                                     new EventDelegate(OnCloseCreateEditGroup),
                                     l_objTreeKeys.GroupKey, //ruleGroupKey 
                                     1  //Construction mode -- Edit
                                     );
                    }
                }
            }


            return l_objResult;
        }

        /// <summary>
        /// OnClick- Delete Estimae Rule Group
        /// 1. Validate Rules in compoenent with key & Use popup-message box to ask user for confirmation
        /// 2. Validate whether the estimate group setup
        /// 3. ValidateSiblingCount - if guestion is raised for remove a default node that is connected with estimate group
        /// 4. Call remove function with  key(NodeID) 
        /// 
        /// </summary>
        /// <returns></returns>
        public Result OnClickDeleteGroup()
        {
            Result l_objResult = Result.Success;
            String l_sPopupMessage = NullDefault.StringDefault;

            // The lookup's result is folded into the same result as OpenMessageBox, so a missing
            // string also trips the messagebox error entry below; OpenMessageBox is called either
            // way, and the actual delete waits for OnGroupRemovePopupClose.
            l_objResult += LoadLocalString(ref l_sPopupMessage, "DELETEGroupConfirmation");

            // The Yes/No answer arrives later as the first parameter of OnGroupRemovePopupClose.
            l_objResult += OpenMessageBox(l_sPopupMessage, CmdShowMessageBox.MessageBoxType.Question, new EventDelegate(OnGroupRemovePopupClose), CmdShowMessageBox.MessageBoxButton.YesNo);
            if (l_objResult.IsNotSuccess)
            {
                l_objResult += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "Unable to open messagebox in OnClickDeleteGroup().");
            }


            return l_objResult;


        }

        /// <summary>
        /// Function fired when user clicks on the context menu-- OnClickDeleteGroup
        /// </summary>
        /// <param name="p_objParams"></param>
        /// <returns></returns>
        public Result OnGroupRemovePopupClose(params object[] p_objParams)
        {
            Result l_objResult;
            l_objResult = Result.Success;

            // The first parameter carries the pressed button; anything other than "Yes" returns
            // success without changes, and the callback needs at least one parameter to read.
            if (p_objParams[0].Equals("Yes"))
            {
                bool l_bIsSetupFound = NullDefault.BoolDefault;
                int l_iGroupSibling = NullDefault.IntDefault;

                // The shared rule group component becomes the record to delete, loaded by key only
                // after the checks pass.
                IUsageEstimateRuleGroup l_objUsageEstimateRuleGroup = CompList.GetByID(m_USAGEESTIMATERULEGROUP) as IUsageEstimateRuleGroup;
                if (l_objUsageEstimateRuleGroup != null)
                {
                    //get node id of tree
                    string l_sNodeID = NullDefault.StringDefault;
                    l_objResult += GetNodeIDForSelectedNode(out l_sNodeID);

                    if (l_objResult.IsSuccess)
                    {

                        //Get Estimation key
                        //Variables to store the Tree Keys
                        Welririx.MeterManagement.Water.ManageUsageEstimationSetupApplet.EstimationKeys l_objTreeKeys = new Welririx.MeterManagement.Water.ManageUsageEstimationSetupApplet.EstimationKeys();

                        //Get Estimation rule group and rule keys cotained in Node Name
                        l_objResult += GetEstimationKeys(l_sNodeID, out l_objTreeKeys);

                        if (l_objResult.IsSuccess)
                        {
                            // l_bIsSetupFound comes back true only when CheckForGroupInSetup
                            // reports zero references to the group, which is the case allowed to
                            // go on.
                            l_objResult += ValidateIsDefaultSetup(l_objTreeKeys.GroupKey, out l_bIsSetupFound);
                        }

                        if (l_objResult.IsSuccess)
                        {
                            // True means no setup references, so the sibling check follows. False,
                            // e.g. a reference count of 2, goes to the else branch, which shows
                            // SetupUsedCurrentGroup and deletes nothing.
                            if (l_bIsSetupFound)
                            {
                                // A group that still has child groups, or failing those rules, is
                                // refused: e.g. no subgroups but three rules gives a count of 3
                                // and the UnableToRemove message.
                                l_objResult += ParseGroups(l_objTreeKeys.GroupKey, out l_iGroupSibling);
                                if (l_objResult.IsSuccess)
                                {
                                    if (l_iGroupSibling > 0)
                                    {
                                        l_objResult += DisplayMessage("UnableToRemove", NullDefault.StringDefault);

                                    }
                                    else
                                    {
                                        // The key from the node ID is set and the record loaded,
                                        // so the delete call runs against the record just read.
                                        l_objUsageEstimateRuleGroup.UsageEstimateRuleGroupKey = l_objTreeKeys.GroupKey;
                                        l_objResult += l_objUsageEstimateRuleGroup.LoadByKey();

                                        if (l_objResult.IsSuccess)
                                        {
                                            //Remove node
                                            l_objResult += RemoveEstimateGroupNode(l_sNodeID, l_objUsageEstimateRuleGroup);
                                        }
                                        else
                                        {
                                            l_objResult += new Result(this, ResultCodesApplet.FAILEDLoad,
                                                                      ResultSeverity.Error,
                                                                      "Unable to load UsageEstimateRuleGroup in OnGroupRemovePopupClose().");
                                        }
                                    }

                                }
                            }
                            else
                            {
                                //Default Rule Setup setting can not be deleted.
                                l_objResult += DisplayMessage("SetupUsedCurrentGroup",
                                                              NullDefault.StringDefault);
                            }
                        }
                        else
                        {
                            // Reached when either key parsing or the setup check failed.
                            l_objResult += new Result(this,
                                                      ResultCodesApplet.FAILEDOperation,
                                                      ResultSeverity.Error,
                                                      "Failed operation validating Setup in OnGroupRemovePopupClose().");
                        }
                    }
                }
                else
                {
                    l_objResult += new Result(this, ResultCodesApplet.NULLComponent,
                                              ResultSeverity.Error,
                                              "Null Component Estimation Rule Group in OnGroupRemovePopupClose().");
                }
            }

            return l_objResult;

        }

        public Result OnChangeRule(object p_objRuleKey)
        {
            Result l_objResult;
            l_objResult = Result.Success;

            // Opens the rule applet for an existing rule whose key comes from the caller rather
            // than from the tree, passing the key then 1, and closes through OnCloseEditRule,
            // which reloads the selected node as it stands.
            l_objResult += CallChildApplet(
                    m_CREATEUSAGEESTIMATERULEMoniker,
                    new EventDelegate(OnCloseEditRule),
                    p_objRuleKey, //ruleKey
                    1  //Construction mode -- Edit
                    );

            return l_objResult;

        }

        /// <summary>
        /// Fires when user click OnClickCreateRule from context menu.
        /// 1. Call ChildApplet for WaterMeterUsageEstimationRuleApplet
        /// 2. Validate node clicked on and retrieve the estimateRuleGroupKey using GetNodeIDForSelectedNode function
        ///  2.1 Call the child applet passing the ruleGroupKey
        /// </summary>
        /// <returns></returns>
        public Result OnClickCreateRule()
        {
            Result l_objResult;
            l_objResult = Result.Success;

            string l_sSelectedNode = NullDefault.StringDefault;

            //Variables to store the Tree Keys
            Welririx.MeterManagement.Water.ManageUsageEstimationSetupApplet.EstimationKeys l_objTreeKeys = new Welririx.MeterManagement.Water.ManageUsageEstimationSetupApplet.EstimationKeys();

            //get the selected node id
            l_objResult += GetNodeIDForSelectedNode(out l_sSelectedNode);

            //Get Estimation key
            if (l_objResult.IsSuccess)
            {

                //Get Estimation rule group and rule keys cotained in Node Name
                l_objResult += GetEstimationKeys(l_sSelectedNode, out l_objTreeKeys);
            }

            // The applet gets 1 first and the group key second, the reverse of the edit call; for
            // "EG5_Root" that key is 5. Create Estimation Rule is only offered in the group node
            // menu.
            if (l_objResult.IsSuccess)
            {

                l_objResult += CallChildApplet(
                    m_CREATEUSAGEESTIMATERULEMoniker,
                    new EventDelegate(OnCloseCreateEditRule),
                    1, //Construction mode-Add
                    l_objTreeKeys.GroupKey //ruleGroupKey
                    );
            }

            return l_objResult;

        }

        /// <summary>
        /// Fires when user click OnClickEditRule from context menu.
        /// 1. Call ChildApplet for i.e WaterMeterUsageEstimationRuleGroupApplet
        /// 2. Validate node clicked on and retrieve the estimateRuleKey using GetNodeIDForSelectedNode function
        ///  2.1 Call the child applet passing the ruleKey
        /// </summary>
        /// <returns></returns>
        public Result OnClickEditRule()
        {
            Result l_objResult;
            l_objResult = Result.Success;

            string l_sSelectedNode = NullDefault.StringDefault;

            //Variables to store the Tree Keys
            Welririx.MeterManagement.Water.ManageUsageEstimationSetupApplet.EstimationKeys l_objTreeKeys = new Welririx.MeterManagement.Water.ManageUsageEstimationSetupApplet.EstimationKeys();

            //get the selected node id
            l_objResult += GetNodeIDForSelectedNode(out l_sSelectedNode);

            //Get Estimation key
            if (l_objResult.IsSuccess)
            {

                //Get Estimation rule group and rule keys cotained in Node Name
                l_objResult += GetEstimationKeys(l_sSelectedNode, out l_objTreeKeys);

                if (l_objResult.IsSuccess)
                {

                    // OnClickEditRule is only wired to the ER node menu, so RuleKey is set and
                    // GroupKey is zero; the rule key goes first and 1 second, and
                    // OnCloseCreateEditRule cuts the ER segment when reloading.
                    l_objResult += CallChildApplet(
                        m_CREATEUSAGEESTIMATERULEMoniker,
                        new EventDelegate(OnCloseCreateEditRule),
                        l_objTreeKeys.RuleKey, //ruleKey
                        1 //Construction mode -- Edit
                        );
                }
            }


            return l_objResult;

        }

        /// <summary>
        /// Popup function- Fires to delete estimate rule from the database
        /// </summary>
        /// <returns></returns>
        public Result OnDeleteRule()
        {
            Result l_objResult;
            l_objResult = Result.Success;

            // The rule to delete comes from the rule grid rather than the tree: only the first
            // entry of DeletedKeys is used, so at most one rule is removed per call.
            GridState l_objGridState = GetControlValueContaining(ESTIMATIONRULEGrid) as GridState;
            if (l_objGridState != null)
            {
                // Converter.CastToInt turns the stored deleted key into the rule key that
                // LoadByKey needs.
                int l_iRuleKey = Converter.CastToInt(l_objGridState.DeletedKeys[0]);

                IUsageEstimateRule l_objUsageRule = CompList.GetByID(m_USAGEESTIMATERULE) as IUsageEstimateRule;

                if (l_objUsageRule != null)
                {
                    //Get current node id
                    string l_sCurrentNodeID = NullDefault.StringDefault;

                    //get the selected node id
                    l_objResult += GetNodeIDForSelectedNode(out l_sCurrentNodeID);

                    if (l_objResult.IsSuccess)
                    {
                        //Get Estimation key
                        //Variables to store the Tree Keys
                        Welririx.MeterManagement.Water.ManageUsageEstimationSetupApplet.EstimationKeys l_objTreeKeys = new Welririx.MeterManagement.Water.ManageUsageEstimationSetupApplet.EstimationKeys();

                        //Get Estimation rule group and rule keys cotained in Node Name
                        l_objResult += GetEstimationKeys(l_sCurrentNodeID, out l_objTreeKeys);

                        if (l_objResult.IsSuccess)
                        {
                            // The tree keys only gate this step on a successful parse; the rule
                            // key itself comes from the grid.
                            l_objUsageRule.UsageEstimateRuleKey = l_iRuleKey;

                            l_objResult += l_objUsageRule.LoadByKey();
                            // The true flag tells RemoveEstimateRuleNode that the selected node is
                            // the rule's parent, so no tree node is deleted and that node itself
                            // is reset and reloaded.
                            if (l_objResult.IsSuccess)
                            {
                                //Remove node
            
                                l_objResult += RemoveEstimateRuleNode(l_sCurrentNodeID, true, l_objUsageRule);
                            }
                        }
                    }
                }
                else
                {
                    l_objResult += new Result(this, ResultCodesApplet.NULLComponent,
                                              ResultSeverity.Error,
                                              "Null Component Estimate Rule object in OnDeleteRule().");
                }
            }
            else
            {
                l_objResult += new Result(this, ResultCodesApplet.NULLComponent,
                                          ResultSeverity.Error,
                                          "Null Not found gridstate in OnDeleteRule().");
            }

            return l_objResult;
        }

        /// <summary>
        /// OnClick- Delete Estimae Rule
        /// 1. Validate Rules in compoenent with key & Use popup-message box to ask user for confirmation
        /// 2. Validate whether the estimate rule setup
        /// 3. Remove estimate rules from the database.
        /// 
        /// </summary>
        /// <returns></returns>
        public Result OnClickDeleteRule()
        {
            Result l_objResult = Result.Success;
            String l_sPopupMessage = NullDefault.StringDefault;

            // Same confirmation pattern as OnClickDeleteGroup, using the DELETERecord string;
            // deletion happens in OnRuleRemovePopupClose once the user answers.
            l_objResult += LoadLocalString(ref l_sPopupMessage, "DELETERecord");

            l_objResult += OpenMessageBox(l_sPopupMessage, CmdShowMessageBox.MessageBoxType.Question, new EventDelegate(OnRuleRemovePopupClose), CmdShowMessageBox.MessageBoxButton.YesNo);
            if (l_objResult.IsNotSuccess)
            {
                l_objResult += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "Unable to open messagebox in OnClickDeleteRule().");
            }


            return l_objResult;
        }

        /// <summary>
        /// Function fired when user clicks on the context menu.
        /// </summary>
        /// <param name="p_objParams"></param>
        /// <returns></returns>
        public Result OnRuleRemovePopupClose(params object[] p_objParams)
        {
            Result l_objResult;
            l_objResult = Result.Success;

            if (p_objParams[0].Equals("Yes"))
            {
                // The shared rule component is the working copy for the delete;
                // RemoveEstimateRuleNode reads its order and group before deleting and clears it
                // after.
                IUsageEstimateRule l_objUsageRule = CompList.GetByID(m_USAGEESTIMATERULE) as IUsageEstimateRule;

                if (l_objUsageRule != null)
                {
                    //Get current node id
                    string l_sCurrentNodeID = NullDefault.StringDefault;

                    //get the selected node id
                    l_objResult += GetNodeIDForSelectedNode(out l_sCurrentNodeID);

                    //Get Estimation key
                    if (l_objResult.IsSuccess)
                    {
                        //Get Estimation key
                        //Variables to store the Tree Keys
                        Welririx.MeterManagement.Water.ManageUsageEstimationSetupApplet.EstimationKeys l_objTreeKeys = new Welririx.MeterManagement.Water.ManageUsageEstimationSetupApplet.EstimationKeys();

                        //Get Estimation rule group and rule keys cotained in Node Name
                        l_objResult += GetEstimationKeys(l_sCurrentNodeID, out l_objTreeKeys);

                        if (l_objResult.IsSuccess)
                        {
                            // The rule key comes from the selected ER node, e.g. 12 from
                            // "ER12_EG5_Root", and the load fills the shared rule so
                            // RemoveEstimateRuleNode can read its calculation order and group.
                            l_objUsageRule.UsageEstimateRuleKey = l_objTreeKeys.RuleKey;
                            l_objResult += l_objUsageRule.LoadByKey();
                            // On success false is passed, marking the selected node as the rule's
                            // own node, so it is deleted from the tree and its parent branch
                            // rebuilt.
                            if (l_objResult.IsSuccess)
                            {
                                //Remove node

                                l_objResult += RemoveEstimateRuleNode(l_sCurrentNodeID, false, l_objUsageRule);
                            }
                            else
                            {
                                l_objResult += new Result(this, ResultCodesApplet.FAILEDLoad,
                                                          ResultSeverity.Error,
                                                          "Unable to load UsageEstimateRule object in OnRuleRemovePopupClose().");
                            }
                        }
                    }
                }
                else
                {
                    l_objResult += new Result(this, ResultCodesApplet.NULLComponent,
                                              ResultSeverity.Error,
                                              "Null Component Estimate Rule object in OnRuleRemovePopupClose().");
                }
            }

            return l_objResult;
        }

        /// <summary>
        /// Function fires when OnExpand node is triggered
        /// </summary>
        /// <returns></returns>
        public Result OnExpandNode()
        {

            Result l_objResult;

            l_objResult = Result.Success;

            string l_sSelectedNodeID = NullDefault.StringDefault;

            //get the selected node id
            l_objResult += GetNodeIDForSelectedNode(out l_sSelectedNodeID);

            if (l_objResult.IsSuccess)
            {
                //Variables to store the Tree Keys
                Welririx.MeterManagement.Water.ManageUsageEstimationSetupApplet.EstimationKeys l_objTreeKeys = new Welririx.MeterManagement.Water.ManageUsageEstimationSetupApplet.EstimationKeys();

                //Get Estimation rule group and rule keys cotained in Node Name
                l_objResult += GetEstimationKeys(l_sSelectedNodeID, out l_objTreeKeys);

                if (l_objResult.IsSuccess)
                {
                    // For the "Root" ID, whose parse leaves NodeType at NullDefault.StringDefault,
                    // top-level groups (parent key 1) are loaded without rules because
                    // LoadChildGroupNodes skips them for "Root"; a group node loads its subgroups,
                    // rules and Default node; rule and Default nodes load nothing.
                    if (l_objTreeKeys.NodeType == NullDefault.StringDefault)
                    {
                        l_objResult += LoadChildGroupNodes(1, l_sSelectedNodeID);
                    }
                    else if (l_objTreeKeys.NodeType == "EstimateGroup")
                    {
                        // Expanding "EG5_Root" adds child groups of group 5 and then its rule and
                        // Default nodes under that node.
                        l_objResult += LoadChildGroupNodes(l_objTreeKeys.GroupKey, l_sSelectedNodeID);
                    }
                }
            }

            return l_objResult;
        }

        /// <summary>
        /// Function fires when OnClickModifySetup link in the context menu is triggered.
        /// </summary>
        /// <returns></returns>
        public Result OnClickModifySetup()
        {
            Result l_objResult;
            l_objResult = Result.Success;

            IUsageEstimationSetup l_objUsageEstimateSetup = CompList.GetByID(m_ESTIMATESETUP) as IUsageEstimationSetup;

            if (l_objUsageEstimateSetup != null)
            {
                // Passes the key of the setup held in CompList, as filled by
                // LoadUsageEstimationSetup; OnClickCreateSetup passes 1 instead. Both close
                // through OnUsageEstimateSetupPopupClose.
                l_objResult += CallChildApplet(
                    m_USAGEESTIMATIONSETUPApplet,
                    new EventDelegate(OnUsageEstimateSetupPopupClose),
                    l_objUsageEstimateSetup.UsageEstimationSetupKey //Key
                    );
            }
            else
            {
                l_objResult += new Result(this, ResultCodesApplet.NULLComponent,
                                          ResultSeverity.Error,
                                          "Null Component Estimation Setup in OnClickModifySetup().");
            }

            return l_objResult;
        }

        /// <summary>
        /// Function fires when OnClickCreateSetup link in the context menu is triggered
        /// </summary>
        /// <returns></returns>
        public Result OnClickCreateSetup()
        {
            Result l_objResult;
            l_objResult = Result.Success;
            IUsageEstimationSetup l_objUsageEstimateSetup = CompList.GetByID(m_ESTIMATESETUP) as IUsageEstimationSetup;

            if (l_objUsageEstimateSetup != null)
            {
                // The shared setup component is only checked for presence here; its key is not
                // passed.
                l_objResult += CallChildApplet(
                    m_USAGEESTIMATIONSETUPApplet,
                    new EventDelegate(OnUsageEstimateSetupPopupClose),
                    1 //Construction mode-Add
                    );
            }
            else
            {
                l_objResult += new Result(this, ResultCodesApplet.NULLComponent,
                                          ResultSeverity.Error,
                                          "Null Component Estimation Setup in OnClickCreateSetup().");
            }

            return l_objResult;
        }

        /// <summary>
        /// When UsageEstimation Setup Popup closes- reload treenodes and usage estimation setup data.
        /// </summary>
        /// <param name="p_objParams"></param>
        /// <returns></returns>
        public Result OnUsageEstimateSetupPopupClose(params object[] p_objParams)
        {
            Result l_objResult;
            l_objResult = Result.Success;


            // The first parameter is the setup key; with no parameters nothing is reloaded.
            if (p_objParams.Length > 0)
            {
                IUsageEstimationSetup l_objUsageEstimateSetup = CompList.GetByID(m_ESTIMATESETUP) as IUsageEstimationSetup;
                if (l_objUsageEstimateSetup != null)
                {
                    // The key from the applet replaces whatever key the shared setup component
                    // held.
                    l_objUsageEstimateSetup.UsageEstimationSetupKey = Converter.CastToInt(p_objParams[0]);
                    l_objResult += l_objUsageEstimateSetup.LoadByKey();

                    if (l_objResult.IsSuccess)
                    {
                        // "Root" has no underscore, so ResetNode's strip keeps the whole string
                        // (IndexOf returns -1, giving Substring(0, 4)) and the root itself is
                        // reset before the setup and the top-level groups are reloaded.
                        l_objResult += ResetNode("Root", NullDefault.StringDefault);

                        if (l_objResult.IsSuccess)
                        {
                            // LoadUsageEstimationSetup then copies the first record of the setup
                            // collection into the component loaded just above.
                            l_objResult += LoadUsageEstimationSetup();
                        }

                        if (l_objResult.IsSuccess)
                        {
                            // Rebuilding the tree re-adds the root menu and top-level groups under
                            // the reset root, and re-checks that the default group exists.
                            l_objResult += LoadReadingEstimationSetupTree();
                        }
                    }
                }
                else
                {
                    l_objResult += new Result(this, ResultCodesApplet.NULLComponent,
                                             ResultSeverity.Error,
                                             "Null Component Estimation Setup object in OnUsageEstimateSetupPopupClose().");
                }

            }
            return l_objResult;

        }

        /// <summary>
        /// Function fires when the Create rule child applet is closed.
        /// Unloads the application to the container.
        /// </summary>
        /// <param name="p_objParams"></param>
        /// <returns></returns>
        public Result OnCloseCreateEditRule(params object[] p_objParams)
        {
            Result l_objResult;
            l_objResult = Result.Success;

            if (p_objParams.Length > 0)
            {
                string l_sCurrentNodeID = NullDefault.StringDefault;
                l_objResult += GetNodeIDForSelectedNode(out l_sCurrentNodeID);

                // For "Create" the selected node is reset as is and reloaded with its own
                // GroupKey, which fits the group node that offers Create Estimation Rule; e.g.
                // "EG5_Root" reloads group 5.
                if (Converter.CastToString(p_objParams[0]).Equals("Create"))
                {
                    //Reset Tree node
                    l_objResult += Page.AddCommand(new CmdResetNode(m_TREEControl, l_sCurrentNodeID));

                    if (l_objResult.IsSuccess)
                    {
                        //Get Estimation keys we could also get it from the resultantRule object
                        Welririx.MeterManagement.Water.ManageUsageEstimationSetupApplet.EstimationKeys l_objTreeKeys = new Welririx.MeterManagement.Water.ManageUsageEstimationSetupApplet.EstimationKeys();
                        l_objResult += GetEstimationKeys(l_sCurrentNodeID, out l_objTreeKeys);
                        if (l_objResult.IsSuccess)
                        {

                            //Load child group node
                            l_objResult += LoadChildGroupNodes(l_objTreeKeys.GroupKey, l_sCurrentNodeID);
                        }
                    }
                    else
                    {
                        l_objResult += new Result(this,
                                                  ResultCodesApplet.FAILEDOperation,
                                                  ResultSeverity.Error,
                                                  "Unable to reset nodes in OnCloseCreateEditRule().");
                    }
                }
                else if (Converter.CastToString(p_objParams[0]).Equals("Modify"))
                {

                    //Reset Tree node
                    l_sCurrentNodeID = l_sCurrentNodeID.Substring(l_sCurrentNodeID.IndexOf('_') + 1, l_sCurrentNodeID.Length - (l_sCurrentNodeID.IndexOf('_') + 1));
                    // For "Modify" the selected node is the ER node that offers Edit Estimation
                    // Rule, so its first segment was cut off to reach the parent group:
                    // "ER12_EG5_Root" becomes "EG5_Root", whose GroupKey 5 drives the reload.
                    l_objResult += Page.AddCommand(new CmdResetNode(m_TREEControl, l_sCurrentNodeID));

                    if (l_objResult.IsSuccess)
                    {
                        //Get Estimation keys we could also get it from the resultantRule object
                        Welririx.MeterManagement.Water.ManageUsageEstimationSetupApplet.EstimationKeys l_objTreeKeys = new Welririx.MeterManagement.Water.ManageUsageEstimationSetupApplet.EstimationKeys();
                        l_objResult += GetEstimationKeys(l_sCurrentNodeID, out l_objTreeKeys);
                        if (l_objResult.IsSuccess)
                        {
                            //Load child group node
                            l_objResult += LoadChildGroupNodes(l_objTreeKeys.GroupKey, l_sCurrentNodeID);
                        }
                    }
                    else
                    {
                        l_objResult += new Result(this,
                                                  ResultCodesApplet.FAILEDOperation,
                                                  ResultSeverity.Error,
                                                  "Unable to reset nodes in OnCloseCreateEditRule().");
                    }
                }

                // Any other first parameter skips both branches and only blanks the pane; after a
                // successful reload the pane is blanked as well.
                if (l_objResult.IsSuccess)
                {
                    //Swap out page
                    l_objResult += SwapPageInContainer(m_BLANKPage);
                }
            }
            return l_objResult;
        }

        /// <summary>
        /// Function fires when the Create rule child applet is closed.
        /// Unloads the application to the container.
        /// </summary>
        /// <param name="p_objParams"></param>
        /// <returns></returns>
        public Result OnCloseEditRule(params object[] p_objParams)
        {
            Result l_objResult;
            l_objResult = Result.Success;

            if (p_objParams.Length > 0)
            {
                Welririx.MeterManagement.Water.ManageUsageEstimationSetupApplet.EstimationKeys l_objTreeKeys = new Welririx.MeterManagement.Water.ManageUsageEstimationSetupApplet.EstimationKeys();


                string l_sCurrentNodeID = NullDefault.StringDefault;
                l_objResult += GetNodeIDForSelectedNode(out l_sCurrentNodeID);
                if (l_objResult.IsSuccess)
                {

                    // "Create" only resets the selected node without reloading it; "Modify" resets
                    // and reloads it using its own ID and GroupKey, with no segment cut off,
                    // unlike OnCloseCreateEditRule.
                    if (Converter.CastToString(p_objParams[0]).Equals("Create"))
                    {
                        //Reset Tree node
                        l_objResult += Page.AddCommand(new CmdResetNode(m_TREEControl, l_sCurrentNodeID));
                        if (l_objResult.IsNotSuccess)
                        {
                            l_objResult += new Result(this,
                                                      ResultCodesApplet.FAILEDOperation,
                                                      ResultSeverity.Error,
                                                      "Unable to reset nodes in OnCloseEditRule().");
                        }


                    }
                    else if (Converter.CastToString(p_objParams[0]).Equals("Modify"))
                    {

                        //Reset Tree node
                        l_objResult += Page.AddCommand(new CmdResetNode(m_TREEControl, l_sCurrentNodeID));
                        if (l_objResult.IsNotSuccess)
                        {
                            l_objResult += new Result(this,
                                                      ResultCodesApplet.FAILEDOperation,
                                                      ResultSeverity.Error,
                                                      "Unable to reset nodes in OnCloseEditRule().");
                        }
                        if (l_objResult.IsSuccess)
                        {
                            l_objResult += GetEstimationKeys(l_sCurrentNodeID, out l_objTreeKeys);
                            if (l_objResult.IsSuccess)
                            {
                                l_objResult += LoadChildGroupNodes(l_objTreeKeys.GroupKey, l_sCurrentNodeID);
                            }
                        }

                    }
                }

                // The pane is blanked whenever the steps above succeeded, including for
                // unrecognised first parameters.
                if (l_objResult.IsSuccess)
                {
                    //Swap out page
                    l_objResult += SwapPageInContainer(m_BLANKPage);
                }
            }
            return l_objResult;
        }

        /// <summary>
        /// Function fires when the CreateGroup child applet is closed.
        /// Unloads the application to the container.
        /// </summary>
        /// <param name="p_objParams"></param>
        /// <returns></returns>
        public Result OnCloseCreateEditGroup(params object[] p_objParams)
        {
            Result l_objResult;
            l_objResult = Result.Success;

            if (p_objParams.Length > 0)
            {
                string l_sCurrentNodeID = NullDefault.StringDefault;
                Welririx.MeterManagement.Water.ManageUsageEstimationSetupApplet.EstimationKeys l_objTreeKeys = new Welririx.MeterManagement.Water.ManageUsageEstimationSetupApplet.EstimationKeys();

                l_objResult += GetNodeIDForSelectedNode(out l_sCurrentNodeID);

                if (l_objResult.IsSuccess)
                {
                    // "Create" reloads the children of the selected node: for "Root" the parsed
                    // GroupKey is 1, so top-level groups are re-added; for "EG5_Root" the
                    // subgroups, rules and Default node of group 5 are.
                    if (Converter.CastToString(p_objParams[0]).Equals("Create"))
                    {

                        // Keys are parsed before the reset, so a malformed ID stops the handler
                        // before any tree command is sent.
                        l_objResult += GetEstimationKeys(l_sCurrentNodeID, out l_objTreeKeys);


                        if (l_objResult.IsSuccess)
                        {
                            //Reset Tree node
                            l_objResult += Page.AddCommand(new CmdResetNode(m_TREEControl, l_sCurrentNodeID));

                            if (l_objResult.IsSuccess)
                            {
                                l_objResult += LoadChildGroupNodes(l_objTreeKeys.GroupKey, l_sCurrentNodeID);
                            }
                            else
                            {
                                l_objResult += new Result(this,
                                                          ResultCodesApplet.FAILEDOperation,
                                                          ResultSeverity.Error,
                                                          "Unable to reset nodes in OnCloseCreateEditGroup().");
                            }
                        }
                    }
                    else if (Converter.CastToString(p_objParams[0]).Equals("Modify"))
                    {
                        // "Modify" came from a group or Default node, so the first segment is cut
                        // to reach the parent: "EG7_EG5_Root" gives "EG5_Root" and group 5 is
                        // reloaded, "DE5_EG5_Root" also gives "EG5_Root", while "EG5_Root" gives
                        // "Root" and key 1.
                        l_sCurrentNodeID = l_sCurrentNodeID.Substring(l_sCurrentNodeID.IndexOf('_') + 1, l_sCurrentNodeID.Length - (l_sCurrentNodeID.IndexOf('_') + 1));

                        l_objResult += GetEstimationKeys(l_sCurrentNodeID, out l_objTreeKeys);
                        if (l_objResult.IsSuccess)
                        {
                            //Reset Tree node
                            l_objResult += Page.AddCommand(new CmdResetNode(m_TREEControl, l_sCurrentNodeID));
                            if (l_objResult.IsNotSuccess)
                            {
                                l_objResult += new Result(this,
                                                          ResultCodesApplet.FAILEDOperation,
                                                          ResultSeverity.Error,
                                                          "Unable to reset nodes in OnCloseCreateEditGroup().");
                            }

                        }

                        if (l_objResult.IsSuccess)
                        {
                            l_objResult += LoadChildGroupNodes(l_objTreeKeys.GroupKey, l_sCurrentNodeID);
                        }

                    }

                    // The pane is blanked only after the chosen branch succeeded.
                    if (l_objResult.IsSuccess)
                    {
                        //Swap out page
                        l_objResult += SwapPageInContainer(m_BLANKPage);
                    }
                }
            }
            return l_objResult;
        }

        #endregion
        #region Private

        /// <summary>
        /// Function adds TreeNode to the tree based on the Group key
        /// </summary>
        /// <param name="p_iGroupKey">Key for estimation rule Group</param>
        /// <param name="p_sNodeName">Name Of the tree node</param>
        /// <param name="p_sParentNodeID">ID of parent Node ID</param>
        /// <returns></returns>
        private Result AddTreeNode(int p_iGroupKey, String p_sNodeName, String p_sParentNodeID)
        {
            Result l_objResult;
            l_objResult = Result.Success;

            // The node ID is "EG" plus the group key, an underscore, then the parent's full ID, so
            // group 5 under Root becomes "EG5_Root" and group 7 beneath it "EG7_EG5_Root";
            // GetEstimationKeys reads only the first segment and NODELevel counts the segments.
            string l_sNodeID = NullDefault.StringDefault;
            int l_iSiblingCount = NullDefault.IntDefault;

            //Generate Node ID based on Key
            //EG- Estimate Rule Group and ER - EstimateRule
            l_sNodeID = Converter.CastToString("EG" + p_iGroupKey) + "_" + p_sParentNodeID;

            //Add TreeNode
            TreeNodeWeb l_objNode = new TreeNodeWeb(l_sNodeID, p_sNodeName);

            // Group nodes use the folder icon; rule and Default nodes use "none".
            l_objNode.IconUrl = "folder";


            if (l_objNode != null)
            {
                if (l_objResult.IsSuccess)
                {
                    // The node is attached under p_sParentNodeID in the tree control.
                    l_objResult += Page.AddCommand(new CmdAddTreeNode(m_TREEControl, p_sParentNodeID, l_objNode));
                }
                else
                {
                    l_objResult += new Result(this,
                                              ResultCodesApplet.FAILEDOperation,
                                              ResultSeverity.Error,
                                              "Unable to add child nodes in AddTreeNode().");
                }

                if (l_objResult.IsSuccess)
                {
                    // ParseGroups counts child groups, or rules when there are none; the count
                    // does not include the Default node that LoadEstimateRule adds under a group.
                    l_objResult += ParseGroups(p_iGroupKey, out l_iSiblingCount);
                }

                //Remove children if none found.
                if (l_objResult.IsSuccess)
                {
                    // A count of zero or less sends CmdNoMoreTreeNodes for the new node; a
                    // positive count leaves it as it was added.
                    if (l_iSiblingCount <= 0)
                    {
                        l_objResult += RemoveChildrenForNode(l_sNodeID);
                    }

                }

                if (l_objResult.IsSuccess)
                {
                    // Every group node gets the group menu, with delete left out when the group's
                    // ID text equals m_DEFAULT.
                    l_objResult += CreateContextMenuForGroupAndEstimationRule(l_sNodeID, p_sNodeName);
                }

            }
            else
            {
                l_objResult += new Result(this,
                                          ResultCodesApplet.FAILEDOperation,
                                          ResultSeverity.Error,
                                          "Unable to create tree node in AddTreeNode().");
            }

            return l_objResult;

        }

        /// <summary>
        /// Check if the default group exists in the db if not add one
        /// </summary>
        /// <param name="p_bHasRow"></param>
        /// <returns></returns>
        private Result CreateDefaultSetup(bool p_bHasRow)
        {
            Result l_objResult = Result.Success;


            // Runs only when LoadDefaultRuleGroup found no group with the ID "Default"; it adds
            // that group and then a setup record pointing all four default rule groups at the new
            // key.
            if (!p_bHasRow) //no default group exists
            {
                IUsageEstimateRuleGroup l_objUsageEstimateRuleGroup = this.CompList.GetByID(m_USAGEESTIMATERULEGROUP) as IUsageEstimateRuleGroup;

                if (l_objUsageEstimateRuleGroup != null)
                {

                    // Add returned id to the component collection as well as the component itself

                    l_objUsageEstimateRuleGroup.UsageEstimateRuleGroupID = m_DEFAULT;

                    // The shared rule group component still holds the state of the failed default
                    // lookup, with only its ID set to m_DEFAULT before the add.
                    l_objResult += l_objUsageEstimateRuleGroup.AddUsageEstimateRuleGroup();

                    if (l_objResult.IsSuccess)
                    {
                        // CreateSetup receives the component's UsageEstimateRuleGroupKey as read
                        // after the add.
                        l_objResult += CreateSetup(l_objUsageEstimateRuleGroup.UsageEstimateRuleGroupKey);
                    }
                    else
                    {
                        l_objResult += new Result(this,
                                                  ResultCodesApplet.FAILEDOperation,
                                                  ResultSeverity.Error,
                                                  "Failed operation Create Default rule group and setup in CreateDefaultSetup().");
                    }

                }
                else
                {
                    l_objResult += new Result(this,
                                              ResultCodesApplet.NULLComponent,
                                              ResultSeverity.Error,
                                              "Null component UsageEstimateRuleGroup in CreateDefaultSetup().");
                }

            }

            return l_objResult;
        }

        /// <summary>
        /// Checks if setup information exists. If not add information to database.
        /// </summary>
        /// <param name="p_iGroupKey"></param>
        /// <returns></returns>
        private Result CreateSetup(int p_iGroupKey)
        {
            Welririx.Core.Result l_objReturn = Welririx.Core.Result.Success;
            IUsageEstimationSetup l_objUsageEstimationSetup = this.CompList.GetByID(m_ESTIMATESETUP) as IUsageEstimationSetup;

            if (l_objUsageEstimationSetup != null)
            {
                // All four default rule group references of the shared setup component get the
                // same key before AddUsageEstimationSetup writes it, e.g. key 3 sets the cycle
                // route, single cycle, single non-cycle and exchange/remove defaults all to group
                // 3.
                l_objUsageEstimationSetup.DefaultCycleRouteRuleGroup.UsageEstimateRuleGroupKey = p_iGroupKey;
                l_objUsageEstimationSetup.DefaultSingleCycleRuleGroup.UsageEstimateRuleGroupKey = p_iGroupKey;
                l_objUsageEstimationSetup.DefaultSingleNonCycleRuleGroup.UsageEstimateRuleGroupKey = p_iGroupKey;
                l_objUsageEstimationSetup.DefaultExchangeRemoveRuleGroup.UsageEstimateRuleGroupKey = p_iGroupKey;

                l_objReturn += l_objUsageEstimationSetup.AddUsageEstimationSetup();
            }
            else
            {
                l_objReturn += new Welririx.Core.Result(this,
                                                      ResultCodesApplet.NULLComponent,
                                                      ResultSeverity.Error, "Null component UsageEstimationSetup in CreateSetup().");
            }

            return l_objReturn;
        }

        /// <summary>
        /// Function adds TreeNode to the tree based on the Rule key
        /// If the node represents default usage estimation rule then a an additional DE- is appended to the nodeid.
        /// </summary>
        /// <param name="p_iRuleKey"> Key for estimation rule</param>
        /// <param name="p_sNodeName">Name of the node</param>
        /// <param name="p_sParentNode">Parent of the estimation rule node</param>
        /// <param name="p_bIsDefault">whether it represents the default node</param>
        /// <returns></returns>
        private Result AddEstimateRuleInTree(int p_iRuleKey, String p_sNodeName, String p_sParentNode, bool p_bIsDefault)
        {
            Result l_objResult;

            l_objResult = Result.Success;
            string l_sNodeID = NullDefault.StringDefault;


            // Default nodes get "DE" and regular rules "ER" before the key; LoadEstimateRule
            // passes the group key for the Default node, so group 5 under "EG5_Root" gives
            // "DE5_EG5_Root", which GetEstimationKeys maps back to GroupKey 5 and NodeType
            // m_DEFAULT.
            if (p_bIsDefault)
            {
                l_sNodeID = Converter.CastToString("DE" + p_iRuleKey) + "_" + p_sParentNode;
            }
            else
            {
                l_sNodeID = Converter.CastToString("ER" + p_iRuleKey) + "_" + p_sParentNode;
            }


            //Add TreeNode
            TreeNodeWeb l_objNode = new TreeNodeWeb(l_sNodeID, p_sNodeName);
            l_objNode.IconUrl = "none";

            if (l_objNode != null)
            {
                // Rule and Default nodes are attached under the group node given as p_sParentNode.
                l_objResult += Page.AddCommand(new CmdAddTreeNode(m_TREEControl, p_sParentNode, l_objNode));

                if (l_objResult.IsSuccess)
                {
                    // Rule and Default nodes are leaves, so CmdNoMoreTreeNodes is sent for each
                    // right after it is added.
                    l_objResult += RemoveChildrenForNode(l_sNodeID);

                    // The Default node gets only Edit Default Rule, which reopens its group; rule
                    // nodes get edit and delete commands.
                    if (l_objResult.IsSuccess)
                    {
                        //Check if it is Default rule so that different context menu can be shown
                        if (p_bIsDefault)
                        {
                            l_objResult += CreateEstimationDefaultNodeContextMenu(l_sNodeID);
                        }
                        else
                        {
                            l_objResult += CreateEstimationRuleNodeContextMenu(l_sNodeID);
                        }
                    }
                }
                else
                {
                    l_objResult += new Result(this,
                                              ResultCodesApplet.FAILEDOperation,
                                              ResultSeverity.Error,
                                              "Unable to add child nodes in AddEstimateRuleInTree().");
                }
            }

            else
            {
                l_objResult += new Result(this,
                                          ResultCodesApplet.FAILEDOperation,
                                          ResultSeverity.Error,
                                          "Unable to add child nodes in AddEstimateRuleInTree().");
            }

            return l_objResult;
        }

        /// <summary>
        /// Function creates context menu for the root node of the tree.
        /// </summary>
        /// <returns></returns>
        private Result AddContextMenuToRootNode()
        {
            Result l_objResult;
            l_objResult = Result.Success;

            String l_sModifyEstimationSetup = "Edit Usage Estimation Setup";
            String l_sCreateEstimateRuleGroup = "Create Estimation Rule Group";


            MenuCommandCollection l_objMenuCommands = new MenuCommandCollection();
            // The label text also goes into ServerRuleParameter, and the second MenuCommand
            // argument is the name of this class's handler for the item, here OnClickModifySetup.
            MenuCommand l_objResultMenuModifyCommand = new MenuCommand(l_sModifyEstimationSetup, "OnClickModifySetup");
            if (l_objResultMenuModifyCommand != null)
            {
                // The edit item's access ID comes from the MeterManagementWaterFunctionAccess
                // enum, while the create-group item below uses a literal.
                l_objResultMenuModifyCommand.ViewAccessId = (int)MeterManagementWaterFunctionAccess.ModifyUsageEstimationSetup;

                l_objResultMenuModifyCommand.ServerRuleParameter = l_sModifyEstimationSetup;
            }
            l_objMenuCommands.Add(l_objResultMenuModifyCommand);

            MenuCommand l_objResultMenuCreateGroup = new MenuCommand(l_sCreateEstimateRuleGroup, "OnClickCreateGroup");
            if (l_objResultMenuCreateGroup != null)
            {
                l_objResultMenuCreateGroup.ViewAccessId = 9759;

                l_objResultMenuCreateGroup.ServerRuleParameter = l_sCreateEstimateRuleGroup;
            }
            l_objMenuCommands.Add(l_objResultMenuCreateGroup);


            // The commands attach to the node with ID "Root", the same ID used as parent for
            // top-level groups.
            l_objResult += Page.AddCommand(new CmdAddTreeContextMenuCommands(m_TREEControl, "Root", true, l_objMenuCommands));

            if (!l_objResult.IsSuccess)
            {
                l_objResult += new Result(this,
                                               ResultCodesApplet.FAILEDOperation,
                                               ResultSeverity.Error,
                                               "Unable to add context menu in AddContextMenuToRootNode().");
            }


            return l_objResult;

        }

        /// <summary>
        /// If the current node is a group type of node ex. EG_1 then add context menu to the respective node. If the node is group node
        /// then get the respective group and rule keys using the function GetEstimationKeys. After getting the keys check for 
        /// Rule exists or Group exists.
        /// - For additional functionality add group's and rule's context menu in the respective code blocks.
        /// </summary>
        /// <param name="p_sNodeID"></param>
        /// <param name="p_sNodeName"></param>
        /// <returns></returns>
        private Result CreateContextMenuForGroupAndEstimationRule(string p_sNodeID, string p_sNodeName)
        {
            Result l_objResult;
            l_objResult = Result.Success;

            Welririx.MeterManagement.Water.ManageUsageEstimationSetupApplet.EstimationKeys l_objTreeKeys = new Welririx.MeterManagement.Water.ManageUsageEstimationSetupApplet.EstimationKeys();

            //Get Estimation keys
            l_objResult += GetEstimationKeys(p_sNodeID, out l_objTreeKeys);
            // The group menu is added only when the node ID parses; a malformed ID leaves the node
            // without a menu.
            if (l_objResult.IsSuccess)
            {
                l_objResult += CreateEstimationRuleGroupNodeContextMenu(p_sNodeID, p_sNodeName);
            }

            return l_objResult;
        }

        /// <summary>
        /// Create context menu for EstimationRule Node
        /// </summary>
        /// <param name="p_sNodeID"></param>
        /// <returns></returns>
        private Result CreateEstimationRuleNodeContextMenu(string p_sNodeID)
        {
            Result l_objResult;
            l_objResult = Result.Success;

            String l_sModifyEstimation = "Edit Estimation Rule";
            String l_sRemoveEstimation = "Delete Estimation Rule";

            MenuCommandCollection l_objMenuCommands = new MenuCommandCollection();

            // Edit opens the rule applet through OnClickEditRule, and delete goes through the
            // OnClickDeleteRule confirmation; each item carries its own view access ID.
            MenuCommand l_objResultMenuModifyCommand = new MenuCommand(l_sModifyEstimation, "OnClickEditRule");
            if (l_objResultMenuModifyCommand != null)
            {
                l_objResultMenuModifyCommand.ViewAccessId = 9748; //Change Estimate Rule

                l_objResultMenuModifyCommand.ServerRuleParameter = l_sModifyEstimation;
            }
            l_objMenuCommands.Add(l_objResultMenuModifyCommand);

            MenuCommand l_objResultMenuDeleteCommand = new MenuCommand(l_sRemoveEstimation, "OnClickDeleteRule");
            if (l_objResultMenuDeleteCommand != null)
            {
                l_objResultMenuDeleteCommand.ViewAccessId = 9749; //Delete Estimate Rule

                l_objResultMenuDeleteCommand.ServerRuleParameter = l_sRemoveEstimation;
            }
            l_objMenuCommands.Add(l_objResultMenuDeleteCommand);

            // Attaches both commands to the rule node's own ID.
            l_objResult += Page.AddCommand(new CmdAddTreeContextMenuCommands(m_TREEControl, p_sNodeID, true, l_objMenuCommands));

            if (!l_objResult.IsSuccess)
            {
                l_objResult += new Result(this,
                                               ResultCodesApplet.FAILEDOperation,
                                               ResultSeverity.Error,
                                               "Unable to add context menu in CreateEstimationRuleNodeContextMenu().");
            }

            return l_objResult;

        }

        /// <summary>
        /// Create context menu for default node
        /// </summary>
        /// <param name="p_sNodeID"></param>
        /// <returns></returns>
        private Result CreateEstimationDefaultNodeContextMenu(string p_sNodeID)
        {
            Result l_objResult;
            l_objResult = Result.Success;

            String l_sModifyEstimation = "Edit Default Rule";

            MenuCommandCollection l_objMenuCommands = new MenuCommandCollection();

            // The Default node's only command routes to OnClickEditGroup, which sees NodeType
            // m_DEFAULT and opens the group applet with that text as its second argument.
            MenuCommand l_objResultMenuModifyCommand = new MenuCommand(l_sModifyEstimation, "OnClickEditGroup");
            if (l_objResultMenuModifyCommand != null)
            {
                l_objResultMenuModifyCommand.ViewAccessId = (int)MeterManagementWaterFunctionAccess.ModifyUsageEstimationSetup;

                l_objResultMenuModifyCommand.ServerRuleParameter = l_sModifyEstimation;
            }
            l_objMenuCommands.Add(l_objResultMenuModifyCommand);

            l_objResult += Page.AddCommand(new CmdAddTreeContextMenuCommands(m_TREEControl, p_sNodeID, true, l_objMenuCommands));

            if (!l_objResult.IsSuccess)
            {
                l_objResult += new Result(this,
                                               ResultCodesApplet.FAILEDOperation,
                                               ResultSeverity.Error,
                                               "Unable to add context menu in CreateEstimationDefaultNodeContextMenu().");
            }

            return l_objResult;

        }

        /// <summary>
        /// Create context menu for regular EstimationRule Group  
        /// </summary>
        /// <param name="p_sNodeID"></param>
        /// <param name="p_sNodeName"> Used for checking whether its default group node so that the delete command is not added</param>
        /// <returns></returns>
        private Result CreateEstimationRuleGroupNodeContextMenu(string p_sNodeID, string p_sNodeName)
        {
            Result l_objResult;
            l_objResult = Result.Success;

            String l_sCreateEstimation = "Create Estimation Rule Group";
            String l_sModifyEstimation = "Edit Estimation Rule Group";
            String l_sRemoveEstimation = "Delete Estimation Rule Group";
            String l_sAddEstimation = "Create Estimation Rule";

            MenuCommandCollection l_objMenuCommands = new MenuCommandCollection();

            // Commands are added in menu order: create group, edit group, delete group unless the
            // node is Default, create rule.
            MenuCommand l_objResultMenuCreateCommand = new MenuCommand(l_sCreateEstimation, "OnClickCreateGroup");
            if (l_objResultMenuCreateCommand != null)
            {
                l_objResultMenuCreateCommand.ViewAccessId = 9759;
                l_objResultMenuCreateCommand.ServerRuleParameter = l_sCreateEstimation;
            }
            l_objMenuCommands.Add(l_objResultMenuCreateCommand);

            MenuCommand l_objResultMenuModifyCommand = new MenuCommand(l_sModifyEstimation, "OnClickEditGroup");
            if (l_objResultMenuModifyCommand != null)
            {
                l_objResultMenuModifyCommand.ViewAccessId = (int)MeterManagementWaterFunctionAccess.ModifyUsageEstimationSetup;
                l_objResultMenuModifyCommand.ServerRuleParameter = l_sModifyEstimation;
            }
            l_objMenuCommands.Add(l_objResultMenuModifyCommand);

            // Compares the display name, not the ID: a group whose ID text is "Default" gets the
            // create, edit and create-rule commands but no delete, so the auto-created default
            // group cannot be removed from its menu.
            if (p_sNodeName != m_DEFAULT)
            {
                MenuCommand l_objResultMenuDeleteCommand = new MenuCommand(l_sRemoveEstimation, "OnClickDeleteGroup");
                if (l_objResultMenuDeleteCommand != null)
                {
                    l_objResultMenuDeleteCommand.ViewAccessId = 9761;
                    l_objResultMenuDeleteCommand.ServerRuleParameter = l_sRemoveEstimation;
                }
                l_objMenuCommands.Add(l_objResultMenuDeleteCommand);
            }

            MenuCommand l_objResultMenuAddCommand = new MenuCommand(l_sAddEstimation, "OnClickCreateRule");
            if (l_objResultMenuAddCommand != null)
            {
                l_objResultMenuAddCommand.ViewAccessId = 9747;

                l_objResultMenuAddCommand.ServerRuleParameter = l_sAddEstimation;
            }
            l_objMenuCommands.Add(l_objResultMenuAddCommand);

            // All commands collected above are attached to the group node in one tree command.
            l_objResult += Page.AddCommand(new CmdAddTreeContextMenuCommands(m_TREEControl, p_sNodeID, true, l_objMenuCommands));

            if (!l_objResult.IsSuccess)
            {
                l_objResult += new Result(this,
                                               ResultCodesApplet.FAILEDOperation,
                                               ResultSeverity.Error,
                                               "Unable to add context menu in CreateEstimationRuleGroupNodeContextMenu().");
            }

            return l_objResult;

        }

        /// <summary>
        /// If the group contains more records not create another node for that rule.
        /// Function to count key collections
        /// </summary>
        /// <param name="p_iGroupKey"></param>
        /// <param name="p_iSiblingCount"></param>
        /// <returns></returns>
        private Result CountUsageEstimateRuleItems(int p_iGroupKey, out int p_iSiblingCount)
        {
            Result l_objResult;
            l_objResult = Result.Success;
            p_iSiblingCount = NullDefault.IntDefault;



            // Reloads the shared rule collection filtered by group, so rules it held from
            // RenderGroup or LoadEstimateRule are replaced by this group's rules;
            // LoadChildGroupNodes calls AddTreeNode, and with it this reload, before
            // LoadEstimateRule loads its own list.
            IUsageEstimateRuleCollection l_objUsageEstimateRuleCollection = base.CompList.GetByID(m_USAGEESTIMATERULES) as IUsageEstimateRuleCollection;
            if (l_objUsageEstimateRuleCollection != null)
            {
                l_objUsageEstimateRuleCollection.UsageEstimateRuleGroup = p_iGroupKey;
                l_objResult += l_objUsageEstimateRuleCollection.Load();

                if (l_objResult.IsSuccess)
                {
                    // On a failed load the count stays at NullDefault.IntDefault.
                    p_iSiblingCount = l_objUsageEstimateRuleCollection.Count;

                }
                else
                {
                    l_objResult += new Result(this,
                                              ResultCodesApplet.FAILEDLoad,
                                              ResultSeverity.Error,
                                              "Enable to load Estimate Rule Collection in CountUsageEstimateRuleItems().");
                }

            }
            else
            {
                l_objResult += new Result(this,
                                          ResultCodesApplet.NULLComponent,
                                          ResultSeverity.Error,
                                          "Null Component Estimate Rule Collection in CountUsageEstimateRuleItems().");
            }

            return l_objResult;
        }

        /// <summary>
        /// Function to Display resource message box
        /// </summary>
        /// <param name="p_strMsgID">Message ID to be retrieved from resource</param>
        /// <returns></returns>
        private Result DisplayMessage(string p_strMsgID, string p_strControlID)
        {
            Result l_objResult;
            l_objResult = Result.Success;
            string l_strMessage = Welririx.Core.Business.NullDefault.StringDefault;


            // The message text is looked up in the applet's resources by p_strMsgID, e.g.
            // "UnableToRemove".
            l_objResult += Welririx.Core.ServerApplication.Strings.LoadLocalString(ref l_strMessage, this, p_strMsgID);

            if (l_objResult.IsSuccess)
            {
                // Every call in this class passes NullDefault.StringDefault as the control ID, so
                // the message appears in an error message box; another ID would set a validation
                // message on that decorated control instead.
                if (p_strControlID.Equals(Welririx.Core.Business.NullDefault.StringDefault))
                {
                    l_objResult += base.OpenMessageBox(l_strMessage, CmdShowMessageBox.MessageBoxType.Error);
                }
                else
                {
                    l_objResult += Page.AddCommand(new CmdSetValidationMsg(GetDecoratedName(p_strControlID), l_strMessage));
                }
                if (l_objResult.IsNotSuccess)
                {
                    l_objResult += new Result(this,
                                                  ResultCodesApplet.FAILEDOperation,
                                                  ResultSeverity.Error,
                                                  "Display Message failed in DisplayMessage().");
                }
            }
            else
            {
                l_objResult += new Result(this,
                                          ResultCodesApplet.FAILEDOperation,
                                          ResultSeverity.Error,
                                          "Unable to read resource file in DisplayMessage().");
            }


            return l_objResult;
        }

        /// <summary>
        /// Returns the node id of the selected node for eg. ER_1_Root
        /// </summary>
        /// <param name="p_sSelectedNodeID"></param>
        /// <returns></returns>
        private Result GetNodeIDForSelectedNode(out string p_sSelectedNodeID)
        {

            Result l_objResult = Result.Success;
            p_sSelectedNodeID = NullDefault.StringDefault;

            string l_sSelectedNodeID = NullDefault.StringDefault;

            // The tree control's value is cast to TreeSelectionState and its ActionNodeId is
            // returned as the node ID; with no state the out value keeps NullDefault.StringDefault
            // and a NOTreeState error is returned.
            TreeSelectionState l_objTreeState = (TreeSelectionState)GetControlValue(m_TREEControl);
            if (l_objTreeState != null)
            {
                l_sSelectedNodeID = l_objTreeState.ActionNodeId;
            }
            else
            {
                l_objResult += new Result(this,
                                          ResultCodesApplet.NOTreeState,
                                          ResultSeverity.Error,
                                          "Tree State couldnot be get in GetNodeIDForSelectedNode().");
            }


            p_sSelectedNodeID = l_sSelectedNodeID;
            return l_objResult;
        }

        /// <summary>
        /// Function checks for NodeIDs is used to return group key and rule Key assigned in the given node.
        /// </summary>
        /// <param name="p_sNodeID">Tree Node ID</param>
        /// <returns></returns>
        private Result GetEstimationKeys(string p_sNodeID, out Welririx.MeterManagement.Water.ManageUsageEstimationSetupApplet.EstimationKeys p_objEstimationKeys)
        {
            Result l_objResult;
            string l_sNodeID = NullDefault.StringDefault;
            string[] sSplitNodeName = { NullDefault.StringDefault };
            int l_iKeyLength;

            // The out struct is reset first, so every exit leaves zero keys and a null NodeType
            // unless the parse sets them.
            p_objEstimationKeys = new ManageUsageEstimationSetupApplet.EstimationKeys();

            l_objResult = Result.Success;



            // Only the first underscore segment is parsed: two letters for the type and the rest
            // as the key, e.g. "ER12_EG5_Root" yields RuleKey 12, NodeType "EstimateRule" and
            // NODELevel 3.
            try
            {
                // When the ID equals NullDefault.StringDefault the split is skipped and the
                // one-element default array is parsed instead.
                if (p_sNodeID != NullDefault.StringDefault)
                {
                    l_sNodeID = p_sNodeID;

                    //Split Node ID
                    sSplitNodeName = l_sNodeID.Split('_');

                }
                l_iKeyLength = sSplitNodeName.Length;
                // NODELevel is set before the prefix checks, so it survives even if a later step
                // throws.
                p_objEstimationKeys.NODELevel = l_iKeyLength;
                //decide the mode of application based on the key type
				if (sSplitNodeName[0].Substring(0, 2).Equals("EG"))
                {
                    // Everything after the two-letter prefix in the first segment is the key, e.g.
                    // "EG12" gives 12.
                    p_objEstimationKeys.GroupKey = Converter.CastToInt(sSplitNodeName[0].Substring(2, sSplitNodeName[0].Length - 2)); //Estimate rule groupKey
                    p_objEstimationKeys.NodeType = "EstimateGroup";
                }
				else if (sSplitNodeName[0].Substring(0, 2).Equals("ER"))
                {
                    p_objEstimationKeys.RuleKey = Converter.CastToInt(sSplitNodeName[0].Substring(2, sSplitNodeName[0].Length - 2));    //EstimateRuleKey
                    p_objEstimationKeys.NodeType = "EstimateRule";
                }
				else if (sSplitNodeName[0].Substring(0, 2).Equals("DE"))
                {
                    // The DE number is a group key, matching how LoadEstimateRule builds Default
                    // node IDs.
                    p_objEstimationKeys.GroupKey = Converter.CastToInt(sSplitNodeName[0].Substring(2, sSplitNodeName[0].Length - 2)); //Estimate rule groupKey
                    p_objEstimationKeys.NodeType = m_DEFAULT;
                }
                else
                {
                    // Any other prefix, including "Ro" from "Root", is treated as the root:
                    // NodeType NullDefault.StringDefault and GroupKey 1, the parent key of
                    // top-level groups.
                    p_objEstimationKeys.NodeType = NullDefault.StringDefault;
                    p_objEstimationKeys.GroupKey = 1;
                }
            }
            catch
            {
                // A first segment shorter than two characters makes Substring throw, and the catch
                // turns any exception into a FAILEDOperation result while the keys keep what was
                // set before the throw.
                l_objResult += new Result(this,
                                          ResultCodesApplet.FAILEDOperation,
                                          ResultSeverity.Error,
                                          "Failed to return EstimationKeys in GetEstimationKeys().");
            }



            return l_objResult;
        }

        /// <summary>
        /// Function Loads Child group node of the selected Node.For instance if the clicked node is ER(EstimationRule)_1 then load only the
        /// child if present
        /// </summary>
        /// <param name="p_iGroupKey">Parent Estimate Group Key</param>
        /// <param name="p_sNodeID">Parent node ID</param>
        /// <returns></returns>
        private Result LoadChildGroupNodes(int p_iGroupKey, string p_sNodeID)
        {
            Result l_objResult;
            l_objResult = Result.Success;

            // A fresh group collection, filtered by ParentGroup, lists the direct child groups of
            // p_iGroupKey.
            IUsageEstimateRuleGroupCollection l_objUsageEstimateRuleGroupCollection = base.NewComponent(m_ESTIMATERULEGROUPSMoniker, this.CurrentUser) as IUsageEstimateRuleGroupCollection;
            if (l_objUsageEstimateRuleGroupCollection != null)
            {

                l_objUsageEstimateRuleGroupCollection.ParentGroup = p_iGroupKey;
                l_objResult += l_objUsageEstimateRuleGroupCollection.Load();

                if (l_objResult.IsSuccess)
                {
                    foreach (IUsageEstimateRuleGroup l_objEstimateRuleGroup in l_objUsageEstimateRuleGroupCollection)
                    {
                        // Each child group goes through AddTreeNode, which also counts its
                        // children and attaches its menu.
                        l_objResult += AddTreeNode(l_objEstimateRuleGroup.UsageEstimateRuleGroupKey, l_objEstimateRuleGroup.UsageEstimateRuleGroupID, p_sNodeID);
                    }

                }
                else
                {
                    l_objResult += new Result(this,
                                              ResultCodesApplet.FAILEDLoad,
                                              ResultSeverity.Error,
                                              "Unable to load UsageEstimateRuleGroups in LoadChildGroupNodes().");
                }

                if (l_objResult.IsSuccess)
                {
                    // Rules and the Default node are added only under group nodes; under the
                    // "Root" ID only groups appear.
                    if (!p_sNodeID.Equals("Root"))
                    {
                        l_objResult += LoadEstimateRule(p_iGroupKey, p_sNodeID);
                    }

                }
            }
            else
            {
                l_objResult += new Result(this,
                                          ResultCodesApplet.NULLComponent,
                                          ResultSeverity.Error,
                                          "Null Component Estimation Rule Group collection in LoadChildGroupNodes().");
            }

            return l_objResult;


        }

        /// <summary>
        /// Function is called from LoadChildGroupNodes to render the rules for the specified Group.
        /// </summary>
        /// <param name="p_iGroupKey">Parent Estimate Group Key</param>
        /// <param name="p_sParentNode">Parent node ID</param>
        /// <returns></returns>
        private Result LoadEstimateRule(int p_iGroupKey, string p_sParentNode)
        {
            Result l_objResult;
            l_objResult = Result.Success;

            // Uses the shared rule collection, so after this call it holds this group's rules for
            // later steps.
            IUsageEstimateRuleCollection l_objUsageRules = CompList.GetByID(m_USAGEESTIMATERULES) as IUsageEstimateRuleCollection;

            if (l_objUsageRules != null)
            {
                //Get the ChildEstimate Rules for the respective parent rule
                l_objResult += l_objUsageRules.LoadChildRule(p_iGroupKey);


                // Each rule returned by LoadChildRule becomes an ER node in collection order, then
                // the Default node is appended last with the group key as its number, e.g. rules
                // 12 and 13 of group 5 under "EG5_Root" give "ER12_EG5_Root", "ER13_EG5_Root" and
                // "DE5_EG5_Root".
                if (l_objResult.IsSuccess)
                {
                    //Add new node to the tree for each child rule for that parent rule -- the default rule is added later at the bottom 
                    foreach (IUsageEstimateRule l_objUsageRule in l_objUsageRules)
                    {
                        l_objResult += AddEstimateRuleInTree(l_objUsageRule.UsageEstimateRuleKey, l_objUsageRule.UsageEstimateRuleID, p_sParentNode, false);

                    }


                    //Add node for default rule
                    if (l_objResult.IsSuccess)
                    {
                        //DE - Default Rule
                        l_objResult += AddEstimateRuleInTree(p_iGroupKey, m_DEFAULT, p_sParentNode, true);
                    }
                }
                else
                {
                    l_objResult += new Result(this,
                                              ResultCodesApplet.FAILEDLoad,
                                              ResultSeverity.Error,
                                              "Null Component Estimation Rule Collection in LoadEstimateRule().");
                }
            }
            else
            {
                l_objResult += new Result(this,
                                          ResultCodesApplet.NULLComponent,
                                          ResultSeverity.Error,
                                          "Null Component Estimation Rule Collection in LoadEstimateRule().");
            }

            return l_objResult;
        }

        /// <summary>
        /// Function to check whether the Default Rule group exists in the database or not.
        /// </summary>
        /// <param name="p_bHasDefaultSetup"></param>
        /// <returns></returns>
        private Result LoadDefaultRuleGroup(out bool p_bHasDefaultSetup)
        {
            Result l_objResult;
            l_objResult = Result.Success;
            p_bHasDefaultSetup = NullDefault.BoolDefault;

            IUsageEstimateRuleGroup l_objUsageEstimateRuleGroup = CompList.GetByID(m_USAGEESTIMATERULEGROUP) as IUsageEstimateRuleGroup;

            if (l_objUsageEstimateRuleGroup != null)
            {
                // Looks the default group up by its ID text through the shared rule group
                // component; a key differing from NullDefault.IntDefault after Load means the row
                // exists. The component keeps the loaded state, which CreateDefaultSetup reuses
                // when it has to add the group.
                l_objUsageEstimateRuleGroup.UsageEstimateRuleGroupID = m_DEFAULT;


                l_objResult += l_objUsageEstimateRuleGroup.Load();

                if (l_objResult.IsSuccess)
                {
                    if (l_objUsageEstimateRuleGroup.UsageEstimateRuleGroupKey != NullDefault.IntDefault)
                    {
                        p_bHasDefaultSetup = true;//has atleast one record

                    }
                }
                else
                {
                    l_objResult += new Result(this,
                                              ResultCodesApplet.FAILEDLoad,
                                              ResultSeverity.Error,
                                              "Failed load Default node in  LoadDefaultRuleGroup().");
                }
            }
            else
            {
                l_objResult += new Result(this,
                                          ResultCodesApplet.NULLComponent,
                                          ResultSeverity.Error,
                                          "Null component UsageEstimateRuleGroup in  LoadDefaultRuleGroup().");
            }


            return l_objResult;
        }

        /// <summary>
        /// Build the tree initially when the applet is loaded. Load only parent estimate groups.Child groups are rendered on demand.
        /// </summary>
        /// <returns></returns>
        private Result LoadReadingEstimationSetupTree()
        {
            Result l_objResult;
            l_objResult = Result.Success;
            bool l_bHasDefaultSetup = NullDefault.BoolDefault;

            //Add context menu to root 
            l_objResult += AddContextMenuToRootNode();
            if (l_objResult.IsSuccess)
            {
                //Validations for Default RULE GROUPs
                l_objResult += LoadDefaultRuleGroup(out l_bHasDefaultSetup);

                if (l_objResult.IsSuccess)
                {
                    // With a default group found this returns success without doing anything.
                    l_objResult += CreateDefaultSetup(l_bHasDefaultSetup);
                    if (l_objResult.IsSuccess)
                    {
                        IUsageEstimateRuleGroupCollection l_objUsageEstimateRuleGroupCollection = base.NewComponent(m_ESTIMATERULEGROUPSMoniker, this.CurrentUser) as IUsageEstimateRuleGroupCollection;

                        if (l_objUsageEstimateRuleGroupCollection != null)
                        {

                            // Top-level groups are those whose ParentGroup is 1, the same key
                            // GetEstimationKeys gives the root; their children are added later
                            // through OnExpandNode.
                            l_objUsageEstimateRuleGroupCollection.ParentGroup = 1; //Only Root Groups
                            l_objResult += l_objUsageEstimateRuleGroupCollection.Load();

                            if (l_objResult.IsSuccess)
                            {
                                foreach (IUsageEstimateRuleGroup l_objEstimateRuleGroup in l_objUsageEstimateRuleGroupCollection)
                                {
                                    // Each top-level group node gets an ID such as "EG5_Root".
                                    l_objResult += AddTreeNode(l_objEstimateRuleGroup.UsageEstimateRuleGroupKey, l_objEstimateRuleGroup.UsageEstimateRuleGroupID, "Root");
                                }

                            }
                            else
                            {
                                l_objResult += new Result(this,
                                                          ResultCodesApplet.FAILEDLoad,
                                                          ResultSeverity.Error,
                                                          "Unable to load Estimation Rule Group in LoadReadingEstimationSetupTree().");
                            }
                        }
                        else
                        {
                            l_objResult += new Result(this,
                                                      ResultCodesApplet.NULLComponent,
                                                      ResultSeverity.Error,
                                                      "Null Component Estimation Rule Group in LoadReadingEstimationSetupTree().");
                        }
                    }
                    else
                    {
                        l_objResult += new Result(this,
                                                  ResultCodesApplet.FAILEDOperation,
                                                  ResultSeverity.Error,
                                                  "Unable to Create Default Setup in LoadReadingEstimationSetupTree().");
                    }
                }
            }
            return l_objResult;

        }

        /// <summary>
        /// Function loads the setup information into usage estimation setup component
        /// </summary>
        /// <returns></returns>
        private Result LoadUsageEstimationSetup()
        {

            Result l_objResult;
            l_objResult = Result.Success;

            IUsageEstimationSetup l_objReadingEstimationSetup = CompList.GetByID(m_ESTIMATESETUP) as IUsageEstimationSetup;

            if (l_objReadingEstimationSetup != null)
            {
                IUsageEstimationSetupCollection l_objReadingEstimationSetups = base.NewComponent(m_USAGEESTIMATIONSETUPSMoniker, this.CurrentUser) as IUsageEstimationSetupCollection;


                if (l_objReadingEstimationSetups != null)
                {
                    l_objResult += l_objReadingEstimationSetups.Load();

                    if (l_objResult.IsSuccess)
                    {
                        // Only the first record is copied into the shared setup component; with no
                        // records the component keeps its current values and the method still
                        // succeeds.
                        if (l_objReadingEstimationSetups.Count > 0)
                        {
                            l_objResult += l_objReadingEstimationSetup.CopyFrom(l_objReadingEstimationSetups[0] as IUsageEstimationSetup);
                            if (l_objResult.IsNotSuccess)
                            {
                                l_objResult += new Result(this,
                                                          ResultCodesApplet.FAILEDOperation,
                                                          ResultSeverity.Error,
                                                          "Unable copy component UsageEstimationSetups to UsageEstimationSetup in LoadUsageEstimationSetup().");
                            }
                        }
                    }
                    else
                    {
                        l_objResult += new Result(this,
                                                  ResultCodesApplet.FAILEDLoad,
                                                  ResultSeverity.Error,
                                                  "Unable to Load Setup Records in LoadUsageEstimationSetup().");
                    }
                }
                else
                {
                    l_objResult += new Result(this,
                                              ResultCodesApplet.NULLComponent,
                                              ResultSeverity.Error,
                                              "Null component estimation setup collection in LoadUsageEstimationSetup().");
                }
            }
            else
            {
                l_objResult += new Result(this,
                                          ResultCodesApplet.NULLComponent,
                                          ResultSeverity.Error,
                                          "Null component estimation setup in LoadUsageEstimationSetup().");
            }

            return l_objResult;
        }

        /// <summary>
        /// Function load estimation group by using group key
        /// </summary>
        /// <param name="p_iGroupKey"></param>
        /// <returns></returns>
        private Result LoadEstimateRuleGroupByKey(int p_iGroupKey)
        {
            Result l_objResult;
            l_objResult = Result.Success;

            IUsageEstimateRuleGroup l_objUsageEstimateRuleGroup = CompList.GetByID(m_USAGEESTIMATERULEGROUP) as IUsageEstimateRuleGroup;

            if (l_objUsageEstimateRuleGroup != null)
            {
                // Fills the shared rule group component, which RenderGroup and RenderDefault load
                // before showing their page and from which SetDefaultNodeValue copies formulas.
                l_objUsageEstimateRuleGroup.UsageEstimateRuleGroupKey = p_iGroupKey;
                l_objResult += l_objUsageEstimateRuleGroup.LoadByKey();
                if (l_objResult.IsNotSuccess)
                {
                    l_objResult += new Result(this,
                                              ResultCodesApplet.FAILEDLoad,
                                              ResultSeverity.Error,
                                              "Failed load Estimate Rule Group in LoadEstimateRuleGroupByKey().");
                }
            }
            else
            {
                l_objResult += new Result(this,
                                          ResultCodesApplet.NULLComponent,
                                          ResultSeverity.Error,
                                          "Null component Estimate Rule Group in LoadEstimateRuleGroupByKey().");
            }
            return l_objResult;
        }

        /// <summary>
        /// function loads estimates by rule Key
        /// </summary>
        /// <param name="p_iRuleKey"></param>
        /// <returns></returns>
        private Result LoadEstimateRuleByKey(int p_iRuleKey)
        {
            Result l_objResult;
            l_objResult = Result.Success;


            IUsageEstimateRule l_objUsageEstimateRule = CompList.GetByID(m_USAGEESTIMATERULE) as IUsageEstimateRule;

            if (l_objUsageEstimateRule != null)
            {
                // Fills the shared rule component in place; a failed load is reported with the
                // NULLComponent code.
                l_objUsageEstimateRule.UsageEstimateRuleKey = p_iRuleKey;

                l_objResult += l_objUsageEstimateRule.LoadByKey();
                if (l_objResult.IsNotSuccess)
                {
                    l_objResult += new Result(this,
                                              ResultCodesApplet.NULLComponent,
                                              ResultSeverity.Error,
                                              "Unable to load UsageEstimateRule in LoadEstimateRuleByKey().");
                }
            }
            else
            {
                l_objResult += new Result(this,
                                          ResultCodesApplet.NULLComponent,
                                          ResultSeverity.Error,
                                          "Null component Estimate Rule in LoadEstimateRuleByKey().");
            }
            return l_objResult;
        }

        /// <summary>
        /// Function loads estimates by group Key
        /// </summary>
        /// <param name="p_iGroupKey"></param>
        /// <returns></returns>
        private Result LoadRules(int p_iGroupKey)
        {
            Result l_objResult;
            l_objResult = Result.Success;

            IUsageEstimateRuleCollection l_objUsageEstimateRules = CompList.GetByID(m_USAGEESTIMATERULES) as IUsageEstimateRuleCollection;
            if (l_objUsageEstimateRules != null)
            {
                // Loads the group's rules into the shared collection, which UpdateEstimateRules
                // later searches after a rearrange.
                l_objResult += l_objUsageEstimateRules.LoadChildRule(p_iGroupKey);

                if (l_objResult.IsNotSuccess)
                {
                    l_objResult += new Result(this,
                                              ResultCodesApplet.FAILEDOperation,
                                              ResultSeverity.Error,
                                              "Failed operation loading child rules in LoadRules().");

                }
            }
            else
            {
                l_objResult += new Result(this,
                                          ResultCodesApplet.NULLComponent,
                                          ResultSeverity.Error,
                                          "Null component Estimate Rule collection in LoadRules().");
            }

            return l_objResult;
        }

        /// <summary>
        /// If siblings exist create related nodes else create context menu 
        /// </summary>
        /// <param name="p_iGroupKey"></param>
        /// <param name="p_iSiblingCount"></param>
        /// <returns></returns>
        private Result ParseGroups(int p_iGroupKey, out int p_iSiblingCount)
        {
            Result l_objResult;
            l_objResult = Result.Success;
            int l_iMovingSiblingCount = NullDefault.IntDefault;


            // A fresh group collection keeps this count from touching the shared components; only
            // the rule fallback below reloads the shared rule collection.
            IUsageEstimateRuleGroupCollection l_objUsageEstimateRuleGroupCollection = this.NewComponent(m_ESTIMATERULEGROUPSMoniker, this.CurrentUser) as IUsageEstimateRuleGroupCollection;
            if (l_objUsageEstimateRuleGroupCollection != null)
            {
                l_objUsageEstimateRuleGroupCollection.ParentGroup = p_iGroupKey;
                l_objResult += l_objUsageEstimateRuleGroupCollection.Load();

                if (l_objResult.IsSuccess)
                {
                    // Child groups take precedence: 2 subgroups return 2 without counting rules;
                    // with none, the rule count is returned, e.g. 3 rules give 3. The count starts
                    // at NullDefault.IntDefault and is written back even on failure.
                    if (l_objUsageEstimateRuleGroupCollection.Count > 0)
                    {
                        l_iMovingSiblingCount = l_objUsageEstimateRuleGroupCollection.Count;
                    }
                    else
                    {
                        l_objResult += CountUsageEstimateRuleItems(p_iGroupKey, out l_iMovingSiblingCount);
                    }
                }
                else
                {
                    l_objResult += new Result(this,
                                              ResultCodesApplet.FAILEDLoad,
                                              ResultSeverity.Error,
                                              "Enable to load Estimate Rule Group Collection in ParseGroups().");
                }

            }
            else
            {
                l_objResult += new Result(this,
                                          ResultCodesApplet.NULLComponent,
                                          ResultSeverity.Error,
                                          "Null Component Estimate Rule Group Collection in ParseGroups().");
            }


            //Return back the sibling count
            p_iSiblingCount = l_iMovingSiblingCount;
            return l_objResult;

        }

        /// <summary>
        /// remove any popupmessage that may be attached to the node. It is used when removing any child nodes in case of
        /// deleting a group or a child node
        /// </summary>
        /// <param name="p_sNodeID"></param>
        /// <returns></returns>
        private Result RemoveChildrenForNode(string p_sNodeID)
        {
            Result l_objResult;
            l_objResult = Result.Success;
            // Sends CmdNoMoreTreeNodes for the node; callers use it for leaves and for groups
            // whose count came back zero or less.
            l_objResult += Page.AddCommand(new CmdNoMoreTreeNodes(m_TREEControl, p_sNodeID));
            if (l_objResult.IsNotSuccess)
            {
                l_objResult += new Result(this,
                                              ResultCodesApplet.FAILEDOperation,
                                              ResultSeverity.Error,
                                              "Unable to Resets Three control nodes in RemoveChildrenForNode().");
            }
            return l_objResult;


        }

        /// <summary>
        /// Replaces PlaceHolder User control with the specified Page Name.
        /// </summary>
        /// <param name="p_sPageName"></param>
        /// <returns></returns>
        private Result SwapPageInContainer(string p_sPageName)
        {
            Result l_objResult;
            l_objResult = Result.Success;

            // All detail pages share the uccDetailInfo container, so each swap replaces whichever
            // node page was showing.
            l_objResult += SwapView(m_NODEDETAILContainer, PagePath + p_sPageName);
            if (l_objResult.IsNotSuccess)
            {
                l_objResult += new Result(this,
                                           ResultCodesApplet.FAILEDOperation,
                                           ResultSeverity.Error,
                                           "Unable Swap User control in SwapPageInContainer().");
            }

            return l_objResult;
        }

        /// <summary>
        /// Remove the estimate group node optionaly check the sibling values and reset node
        /// </summary>
        /// <param name="p_sNodeID"></param>
        /// <param name="p_objUsageEstimateRuleGroup"></param>
        private Result RemoveEstimateGroupNode(string p_sNodeID, IUsageEstimateRuleGroup p_objUsageEstimateRuleGroup)
        {
            Result l_objResult;
            l_objResult = Result.Success;

            ManageUsageEstimationSetupApplet.EstimationKeys l_objTreeKeys = new ManageUsageEstimationSetupApplet.EstimationKeys();

            //Remove node
            l_objResult += Page.AddCommand(new CmdTreeDeleteNode(m_TREEControl, p_sNodeID));

            // The node is removed from the tree before the database delete; if that delete fails,
            // the node is already gone and the error is returned.
            if (l_objResult.IsSuccess)
            {
                //Delete from database
                l_objResult += p_objUsageEstimateRuleGroup.DeleteEstimateRuleGroup();

                if (l_objResult.IsSuccess)
                {
                    // Clear empties the shared rule group component once the record is deleted.
                    l_objResult += p_objUsageEstimateRuleGroup.Clear();
                }
                else
                {
                    l_objResult += new Result(this,
                                              ResultCodesApplet.FAILEDOperation,
                                              ResultSeverity.Error,
                                              "Unable to delete UsageEstimateRuleGroup in RemoveEstimateGroupNode().");
                }
                // ResetNode with an empty second argument resets the parent, e.g. "EG7_EG5_Root"
                // resets "EG5_Root" and, if group 5 now has no subgroups or rules, marks it
                // childless; the ID is then cut the same way so the parent's children are reloaded
                // with key 5.
                if (l_objResult.IsSuccess)
                {
                    //(1) Reset Node
                    l_objResult += ResetNode(p_sNodeID, NullDefault.StringDefault);
                    if (l_objResult.IsSuccess)
                    {
                        p_sNodeID = p_sNodeID.Substring(p_sNodeID.IndexOf('_') + 1, p_sNodeID.Length - (p_sNodeID.IndexOf('_') + 1));
                        l_objResult += GetEstimationKeys(p_sNodeID, out l_objTreeKeys);
                        if (l_objResult.IsSuccess)
                        {
                            l_objResult += LoadChildGroupNodes(l_objTreeKeys.GroupKey, p_sNodeID);
                        }
                    }

                    //(2) Swap control
                    if (l_objResult.IsSuccess)
                    {
                        // The pane is blanked so it no longer shows the deleted group.
                        l_objResult += SwapPageInContainer(m_BLANKPage);
                    }
                }
            }

            return l_objResult;
        }

        /// <summary>
        /// Default being the set default values. There are rule values that need to be set manually since the specified
        /// group doesn't have it .
        /// </summary>
        /// <returns></returns>
        private Result SetDefaultNodeValue()
        {
            Result l_objResult;
            l_objResult = Result.Success;

            IUsageEstimateRule l_objUsageEstimateRule = CompList.GetByID(m_USAGEESTIMATERULE) as IUsageEstimateRule;

            // Builds an in-memory Default rule from the group that RenderDefault loaded just
            // before: the group's condition and default estimate formulas, normal and high, become
            // the rule's formulas, and nothing is saved here. If the rule component is missing the
            // method returns success without changes.
            if (l_objUsageEstimateRule != null)
            {
                IUsageEstimateRuleGroup l_objUsageRuleGroup = CompList.GetByID(m_USAGEESTIMATERULEGROUP) as IUsageEstimateRuleGroup;

                if (l_objUsageRuleGroup != null)
                {
                    l_objUsageEstimateRule.UsageEstimateRuleID = m_DEFAULT;
                    //Copy the values from rule group
                    l_objUsageEstimateRule.ConditionFormula.HandlerKey = l_objUsageRuleGroup.ConditionFormula.HandlerKey;
                    l_objUsageEstimateRule.ConditionFormula.HandlerDisplayName = l_objUsageRuleGroup.ConditionFormula.HandlerDisplayName;
                    l_objUsageEstimateRule.UsageEstimateFormula.HandlerKey = l_objUsageRuleGroup.DefaultEstimateFormula.HandlerKey;
                    l_objUsageEstimateRule.UsageEstimateFormula.HandlerDisplayName = l_objUsageRuleGroup.DefaultEstimateFormula.HandlerDisplayName;
                    l_objUsageEstimateRule.HighConditionFormula.HandlerKey = l_objUsageRuleGroup.HighConditionFormula.HandlerKey;
                    l_objUsageEstimateRule.HighConditionFormula.HandlerDisplayName = l_objUsageRuleGroup.HighConditionFormula.HandlerDisplayName;
                    l_objUsageEstimateRule.HighUsageEstimateFormula.HandlerKey = l_objUsageRuleGroup.HighDefaultEstimateFormula.HandlerKey;
                    l_objUsageEstimateRule.HighUsageEstimateFormula.HandlerDisplayName = l_objUsageRuleGroup.HighDefaultEstimateFormula.HandlerDisplayName;
                    // The group's ID text is copied onto the rule's group reference, together with
                    // the fixed ID, description and NullDefault.IntDefault calculation order.
                    l_objUsageEstimateRule.UsageEstimateRuleGroup.UsageEstimateRuleGroupID = l_objUsageRuleGroup.UsageEstimateRuleGroupID;
                    l_objUsageEstimateRule.CalculationOrder = NullDefault.IntDefault;
                    l_objUsageEstimateRule.Description = "Default Rule";
                }
                else
                {
                    l_objResult += new Result(this,
                                              ResultCodesApplet.NULLComponent,
                                              ResultSeverity.Error,
                                              "Null Component Estimation Rule Group in SetDefaultNodeValue().");
                }
            }


            return l_objResult;
        }

        /// <summary>
        /// Remove rule from the estimation and correspondingly change the calculation order in remaining rules
        /// </summary>
        /// <param name="p_sNodeID"> Selected Node id .i.e. NODE to be removed</param>
        /// <param name="p_bIsParent">Whether its the parent node or not. false in case of nodes other than parent</param>
        /// <param name="p_objUsageEstimateRule">Passing existing object so as not to create another instance.</param>
        private Result RemoveEstimateRuleNode(string p_sNodeID, bool p_bIsParent, IUsageEstimateRule p_objUsageEstimateRule)
        {

            Result l_objResult;

            l_objResult = Result.Success;
            int l_iCalOrder = NullDefault.IntDefault;
            int l_iRuleGroupKey = NullDefault.IntDefault;
            ManageUsageEstimationSetupApplet.EstimationKeys l_objTreeKeys = new ManageUsageEstimationSetupApplet.EstimationKeys();

            // With false only the rule's own node is deleted from the tree; with true the selected
            // node is the parent and stays.
            if (!p_bIsParent)
            {
                //Remove from the tree
                l_objResult += Page.AddCommand(new CmdTreeDeleteNode(m_TREEControl, p_sNodeID));

            }

            if (l_objResult.IsSuccess)
            {
                // Order and group key are read before the delete because Clear afterwards empties
                // the component.
                l_iCalOrder = p_objUsageEstimateRule.CalculationOrder;
                l_iRuleGroupKey = p_objUsageEstimateRule.UsageEstimateRuleGroup.UsageEstimateRuleGroupKey;

                l_objResult += p_objUsageEstimateRule.DeleteUsageEstimateRule();

                if (l_objResult.IsSuccess)
                {
                    l_objResult += p_objUsageEstimateRule.Clear();

                    if (l_objResult.IsSuccess)
                    {
                        // Renumbers the rules that follow the deleted one within its group.
                        l_objResult += UpdateCalculationOrder(l_iRuleGroupKey, l_iCalOrder);
                    }
                    else
                    {
                        l_objResult += new Result(this,
                                                  ResultCodesApplet.FAILEDOperation,
                                                  ResultSeverity.Error,
                                                  "Failed operation clear object value  in RemoveEstimateRuleNode().");
                    }
                }
                else
                {
                    l_objResult += new Result(this,
                                              ResultCodesApplet.FAILEDOperation,
                                              ResultSeverity.Error,
                                              "Unable to delete UsageEstimateRule in RemoveEstimateRuleNode().");
                }
                if (l_objResult.IsSuccess)
                {
                    if (p_bIsParent)
                    {
                        // With true, the selected node itself is reset and reloaded, e.g.
                        // "EG5_Root" with its own GroupKey 5.
                        l_objResult += ResetNode(p_sNodeID, "Current");
                        if (l_objResult.IsSuccess)
                        {
                            l_objResult += GetEstimationKeys(p_sNodeID, out l_objTreeKeys);
                        }

                        if (l_objResult.IsSuccess)
                        {
                            l_objResult += LoadChildGroupNodes(l_objTreeKeys.GroupKey, p_sNodeID);
                        }
                    }
                    else
                    {
                        //Remove Tree Node
                        l_objResult += ResetNode(p_sNodeID, NullDefault.StringDefault);

                        //Reload parent branch child node
                        p_sNodeID = p_sNodeID.Substring(p_sNodeID.IndexOf('_') + 1, p_sNodeID.Length - (p_sNodeID.IndexOf('_') + 1));
                        // With false, the ID has been cut to the parent: "ER12_EG5_Root" becomes
                        // "EG5_Root", which ResetNode reset above and which is now reloaded with
                        // key 5.
                        if (l_objResult.IsSuccess)
                        {
                            l_objResult += GetEstimationKeys(p_sNodeID, out l_objTreeKeys);
                            if (l_objResult.IsSuccess)
                            {
                                l_objResult += LoadChildGroupNodes(l_objTreeKeys.GroupKey, p_sNodeID);
                            }
                        }
                    }

                    //Reset panel to blank
                    if (l_objResult.IsSuccess)
                    {
                        // The pane is blanked so it no longer shows the deleted rule.
                        l_objResult += SwapPageInContainer(m_BLANKPage);
                    }
                }
            }
            else
            {
                // Reached only when deleting the tree node failed, in which case the database
                // record is left alone.
                l_objResult += new Result(this,
                                          ResultCodesApplet.FAILEDOperation,
                                          ResultSeverity.Error,
                                          "Failed operation remove node from tree in RemoveEstimateRuleNode().");
            }



            return l_objResult;
        }

        /// <summary>
        /// Update calculation order of the rules after a rule has been deleted.
        /// </summary>
        /// <param name="p_iGroupKey"></param>
        /// <param name="p_iCalculationOrder"></param>
        /// <returns></returns>
        private Result UpdateCalculationOrder(int p_iGroupKey, int p_iCalculationOrder)
        {
            Result l_objResult;
            l_objResult = Result.Success;

            IUsageEstimateRuleCollection l_objUsageRuleColection = ServerApplication.NewComponent(m_USAGEESTIMATERULESMoniker, this.CurrentUser) as IUsageEstimateRuleCollection;
            if (l_objUsageRuleColection != null)
            {
                // Each rule NextCalculationOrders returns for the group and order is decremented
                // and saved; if it returns the rules at orders 3 and 4 after order 2 was deleted,
                // they become 2 and 3. Update errors accumulate but the loop carries on.
                l_objResult += l_objUsageRuleColection.NextCalculationOrders(p_iGroupKey, p_iCalculationOrder);
                if (l_objResult.IsSuccess)
                {
                    foreach (IUsageEstimateRule l_objUsageRule in l_objUsageRuleColection)
                    {
                        l_objUsageRule.CalculationOrder--;
                        l_objResult += l_objUsageRule.UpdateUsageEstimateRule();
                    }
                }
                else
                {
                    l_objResult += new Result(this,
                                              ResultCodesApplet.FAILEDLoad,
                                              ResultSeverity.Error,
                                              "Failed Load Calculation order in UpdateCalculationOrder().");
                }

            }
            else
            {
                l_objResult += new Result(this,
                                          ResultCodesApplet.NULLComponent,
                                          ResultSeverity.Error,
                                          "Null component UsageEstimateRuleCollection in UpdateCalculationOrder().");
            }

            return l_objResult;
        }

        /// <summary>
        /// Reset node and validate the sibling count.
        /// </summary>
        /// <param name="p_sNodeID"></param>
        /// <param name="p_sCurrentNode"></param>
        /// <returns></returns>
        private Result ResetNode(string p_sNodeID, string p_sCurrentNode)
        {
            Result l_objResult;
            l_objResult = Result.Success;

            Welririx.MeterManagement.Water.ManageUsageEstimationSetupApplet.EstimationKeys l_objTreeKeys = new Welririx.MeterManagement.Water.ManageUsageEstimationSetupApplet.EstimationKeys();
            int l_iSiblingCount = NullDefault.IntDefault;
            string l_sNodeID = NullDefault.StringDefault;

            // An empty second argument means reset the parent: the first segment is cut off, e.g.
            // "ER12_EG5_Root" to "EG5_Root", and an ID with no underscore is kept whole since
            // IndexOf returns -1. Any other value, such as "Current", resets the given node.
            if (p_sCurrentNode == NullDefault.StringDefault)
            {
                l_sNodeID = p_sNodeID.Substring(p_sNodeID.IndexOf('_') + 1, p_sNodeID.Length - (p_sNodeID.IndexOf('_') + 1));
            }
            else
            {
                l_sNodeID = p_sNodeID;
            }
            l_objResult += Page.AddCommand(new CmdResetNode(m_TREEControl, l_sNodeID));

            if (l_objResult.IsSuccess)
            {

                //remove tree context menu if the child node doesn't exist
                l_objResult += GetEstimationKeys(l_sNodeID, out l_objTreeKeys);

                if (l_objResult.IsSuccess)
                {
                    // After the reset the node's group is recounted, and zero child groups and
                    // rules marks it childless; a node whose GroupKey equals
                    // NullDefault.IntDefault skips the count.
                    if (l_objTreeKeys.GroupKey != NullDefault.IntDefault)
                    {
                        l_objResult += ParseGroups(l_objTreeKeys.GroupKey, out l_iSiblingCount);
                        if (l_objResult.IsSuccess)
                        {
                            if (l_iSiblingCount <= 0)
                            {
                                l_objResult += RemoveChildrenForNode(l_sNodeID);
                            }
                        }
                    }
                }
            }
            else
            {
                l_objResult += new Result(this,
                                          ResultCodesApplet.FAILEDOperation,
                                          ResultSeverity.Error,
                                          "Failed operation reset node in ResetNode().");

            }

            return l_objResult;

        }

        /// <summary>
        /// FUnction to render the right pane with the group page. 
        /// </summary>
        /// <param name="p_iGroupKey"></param>
        /// <returns></returns>
        private Result RenderGroup(int p_iGroupKey)
        {
            Result l_objResult;
            l_objResult = Result.Success;


            //Query rule group
            l_objResult += LoadEstimateRuleGroupByKey(p_iGroupKey);

            //Query Rules
            if (l_objResult.IsSuccess)
            {
                // The group and then its rules are loaded into the shared components before the
                // group page is swapped in.
                l_objResult += LoadRules(p_iGroupKey);
            }
            //Swap in right control
            if (l_objResult.IsSuccess)
            {
                l_objResult += SwapPageInContainer(m_ESTIMATERULEGROUPUserControl);
            }

            return l_objResult;
        }

        /// <summary>
        /// Function to render the right pane with the appro. rule
        /// </summary>
        /// <param name="p_iRuleKey"></param>
        /// <returns></returns>
        private Result RenderRule(int p_iRuleKey)
        {
            Result l_objResult;
            l_objResult = Result.Success;

            //Query Rule
            l_objResult += LoadEstimateRuleByKey(p_iRuleKey);

            //Swap in rule 
            if (l_objResult.IsSuccess)
            {

                l_objResult += SwapPageInContainer(m_ESTIMATERULEUserControl);
            }
            else
            {
                // Reached when the rule failed to load; the page is not swapped.
                l_objResult += new Result(this,
                                          ResultCodesApplet.FAILEDLoad,
                                          ResultSeverity.Error,
                                          "Unable to load RuleKey in RenderRule().");
            }

            return l_objResult;
        }

        /// <summary>
        /// Function to render right pane with default rule. Reassign default 
        /// </summary>
        /// <param name="p_iGroupKey"></param>
        /// <returns></returns>
        private Result RenderDefault(int p_iGroupKey)
        {
            Result l_objResult;
            l_objResult = Result.Success;

            if (l_objResult.IsSuccess)
            {
                //Query Estimation group
                l_objResult += LoadEstimateRuleGroupByKey(p_iGroupKey);

                // SetDefaultNodeValue needs the group loaded just above, since it copies that
                // group's formulas into the shared rule.
                if (l_objResult.IsSuccess)
                {
                    //Set Default Values
                    l_objResult += SetDefaultNodeValue();

                }

                if (l_objResult.IsSuccess)
                {
                    l_objResult += SwapPageInContainer(m_ESTIMATERULEGROUPUserControl);

                    if (l_objResult.IsSuccess)
                    {
                        Grid l_objEstimationRuleGrid = FindControl(ESTIMATIONRULEGrid) as Grid;

                        if (l_objEstimationRuleGrid != null)
                        {
                            // The group page is reused for the Default node with the rule grid
                            // hidden; FindControl runs after the swap.
                            l_objEstimationRuleGrid.Visible = false;
                        }
                        else
                        {
                            l_objResult += new Result(this,
                                                      ResultCodesApplet.NULLComponent,
                                                      ResultSeverity.Error,
                                                      "Not found Grid control in RenderDefault().");
                        }
                    }
                }
            }

            return l_objResult;
        }

        /// <summary>
        /// Function needs component os UsageEstimationRules and works on the collection provided.Efficent way of updation rule in
        /// database rather than opening new collection and updating.
        /// </summary>
        /// <param name="p_objUsageEstimateRule"></param>
        /// <param name="p_iNewCalOrder"></param>
        /// <returns></returns>
        private Result UpdateEstimateRules(IUsageEstimateRule p_objUsageEstimateRule, int p_iNewCalOrder)
        {
            Result l_objResult;
            l_objResult = Result.Success;

            IUsageEstimateRuleCollection l_objUsageEstimateRules = CompList.GetByID(m_USAGEESTIMATERULES) as IUsageEstimateRuleCollection;
            if (l_objUsageEstimateRules != null)
            {
                // Searches the shared rule collection for a rule matching both the key and the
                // current calculation order of the passed rule, writes the new order to the first
                // match and saves it; if nothing matches, nothing is updated and success is
                // returned.
                foreach (IUsageEstimateRule l_objUsageRule in l_objUsageEstimateRules)
                {
                    if ((p_objUsageEstimateRule.CalculationOrder == l_objUsageRule.CalculationOrder)
                       && p_objUsageEstimateRule.UsageEstimateRuleKey == l_objUsageRule.UsageEstimateRuleKey)
                    {
                        l_objUsageRule.CalculationOrder = p_iNewCalOrder;
                        l_objResult += l_objUsageRule.UpdateUsageEstimateRule();
                        break;
                    }
                }
            }
            else
            {
                l_objResult += new Result(this,
                                          ResultCodesApplet.NULLComponent,
                                          ResultSeverity.Error,
                                          "Failed operation reset node in UpdateEstimateRules().");

            }

            return l_objResult;
        }

        /// <summary>
        /// Fucntion to validate ifthe group is used any where in the ratesetup rules
        /// </summary>
        /// <param name="p_bIsValid"></param>
        /// <returns></returns>
        private Result ValidateIsDefaultSetup(int p_iGroupKey, out bool p_bIsValid)
        {
            Result l_objResult;

            bool l_bIsValid = NullDefault.BoolDefault;
            Int32 l_iSetupExists = NullDefault.IntDefault;

            l_objResult = Result.Success;

            IUsageEstimationSetupCollection l_objReadingEstimationSetup = ServerApplication.NewComponent(m_USAGEESTIMATIONSETUPSMoniker, this.CurrentUser) as IUsageEstimationSetupCollection;

            if (l_objReadingEstimationSetup != null)
            {

                // CheckForGroupInSetup fills l_iSetupExists for the group; only a value of 0 sets
                // the out flag true, so e.g. 1 keeps it false. On failure the flag stays at
                // NullDefault.BoolDefault.
                l_objResult += l_objReadingEstimationSetup.CheckForGroupInSetup(p_iGroupKey, ref l_iSetupExists);


                if (l_objResult.IsSuccess)
                {
                    if (l_iSetupExists == 0)
                    {
                        l_bIsValid = true;
                    }

                }
                else
                {
                    l_objResult += new Result(this,
                                              ResultCodesApplet.FAILEDLoad,
                                              ResultSeverity.Error,
                                              "Failed load UsageEstimationSetups in ValidateIsDefaultSetup().");
                }
            }
            else
            {
                l_objResult += new Result(this,
                                          ResultCodesApplet.NULLComponent,
                                          ResultSeverity.Error,
                                          "Null component UsageEstimationSetupCollection in ValidateIsDefaultSetup().");
            }

            p_bIsValid = l_bIsValid;
            return l_objResult;
        }


        #endregion
        #endregion Method

    }
}
