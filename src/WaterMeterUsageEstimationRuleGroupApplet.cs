/*
 * Runs a modal dialog that creates or modifies a water usage estimation rule group, keeping one
 * rule group component in the applet's component list under a fixed ID. An InitView overload
 * records the mode ("Create" or "Modify") and a default-node marker in applet state, sets the
 * group or parent key on the component and opens the modal page. InitialLoad then loads the group
 * by key in Modify mode, and for a default node it hides or disables some controls. Each of four
 * formula popups returns to OnCloseFormulaPopup, which writes the chosen handler key and display
 * name into the formula slot named by the event. OnClickSave reloads the four formula handlers,
 * checks the group ID for duplicates, then adds or updates the group and closes the modal view;
 * SetDefaultValues must have put the component in the list first, because every other method looks
 * it up there.
 */
namespace Welririx.MeterManagement.Water
{
    using System;
    using System.Web.UI;
    using Welririx.Core;
    using Welririx.Core.Business;
    using Welririx.Core.Data;
    using Welririx.UI.Web;
    using Welririx.UI.Web.Controls;
    using Welririx.UI.Web.Events;
    using Welririx.UI.Web.Controls.DataControls;
    using Welririx.Core.Business.BusinessData;

	/// <summary>
	/// WaterMeterUsageEstimationRuleGroupApplet class.
	/// </summary>
	public class WaterMeterUsageEstimationRuleGroupApplet : ChildVisualApplet
    {
		#region private Constants...
        
            /// <summary>
            /// Moniker that SetDefaultValues passes to NewComponent to create the rule group
            /// component this applet edits.
            /// </summary>
            private const string m_ESTIMATERULEGROUPMoniker = "Welririx.MeterManagement.Water.UsageEstimateRuleGroup";          
            /// <summary>
            /// Collection moniker, used only by ValidateRuleGroupID to obtain the object that
            /// counts groups with the same ID.
            /// </summary>
            private const string m_ESTIMATERULEGROUPSMoniker = "Welririx.MeterManagement.Water.UsageEstimateRuleGroupCollection";
            /// <summary>
            /// Child applet opened by all four OnSelect...Popup methods; each registers
            /// OnCloseFormulaPopup as the callback for when it closes.
            /// </summary>
            private const string m_FORMULAPOPUPMoniker = "Welririx.MeterManagement.Water.WaterMeterUsageEstimationFormulaPopupApplet";
            /// <summary>
            /// OnClickSave takes the product family and component name of this moniker to find
            /// formula events, and the popups receive it as an argument.
            /// </summary>
            private const string m_USAGEESTIMATESETUPMoniker = "Welririx.MeterManagement.Water.UsageEstimateSetup";
            /// <summary>
            /// These four event names do two jobs: OnClickSave uses them to load the matching
            /// event, and SetsSelectedValues uses them to choose which formula slot on the group to
            /// write.
            /// </summary>
            private const string m_CONDITIONFORMULAEvent = "WaterUsageEstimateCondition";          
            private const string m_ESTIMATIONFORMULAEvent = "WaterUsageEstimate";
            private const string m_HIGHCONDITIONFORMULAEvent = "WaterHighUsageEstimateCondition";
            private const string m_HIGHESTIMATIONFORMULAEvent = "WaterHighUsageEstimate";

            /// <summary>
            /// Relative page name; the PageUrl property joins it to PagePath.
            /// </summary>
            private const string m_PAGEUrl = "WaterMeterUsageEstimateRuleGroupPage.aspx";
            /// <summary>
            /// Create title is used for the modal window in create mode and, in every mode, as the
            /// tab title that InitialLoad sets; the modify title is used only for the modal window.
            /// </summary>
            private const string m_TITLE = "Create Usage Estimation Rule Group";
            private const string m_MODIFYTITLE = "Modify Usage Estimation Rule Group";
    
            /// <summary>
            /// Size values that both InitView overloads pass to OpenModalWindow.
            /// </summary>
            private const int m_WIDTH = 650;
            private const int m_HEIGHT = 500;

            /// <summary>
            /// ID under which the rule group component is stored in CompList; every lookup in this
            /// class goes through it, so it must match the ID used in SetDefaultValues.
            /// </summary>
            private const string m_USAGEESTIMATERULEGROUP = "UsageEstimateRuleGroup";

            /// <summary>
            /// State keys for the action mode and the base-group flag; CleanUpStateSettings clears
            /// both, together with the default-node key.
            /// </summary>
            private const string m_MODE = "Mode";
            private const string m_ISBASEGROUP = "isBaseGroup";          
            /// <summary>
            /// Used both as a state key and as the value it is compared with:
            /// LoadUsageEstiomationGroupItem treats a stored node type equal to "Default" as a
            /// default node.
            /// </summary>
            private const string m_ISDEFAULT = "Default";

            /// <summary>
            /// Control IDs looked up by DisableControlsForDefaultNode; DisplayMessage also uses the
            /// rule group ID box as the target of its duplicate-ID message.
            /// </summary>
            private const string m_RULEGROUPIDEditBox = "ebRuleGroupID";
            private const string m_PARENTGROUPIDEditBox = "ebParentGroupID";
            private const string m_CONDITIONFORMULAEditBox = "ebConditionFormula";
            private const string m_DESCRIPTIONEditBox = "ebDescription";
            private const string m_DEFAULTRULEGROUPIDEditBox = "ebDefaultGroupID";
            private const string m_DEFAULTPARENTGROUPIDEditBox = "ebDefaultParentGroupID";
            private const string m_ESTIMATIONFORMULAEditBox = "ebEstimationFormula";
            private const string m_HIGHCONDITIONFORMULAEditBox = "ebHighConditionFormula";

		#endregion

		#region ResultCodes...

		/// <summary>
		/// Result codes of the applet.
		/// </summary>
		public struct ResultCodesApplet
		{
			/// <summary>
			/// Null component.
			/// </summary>
			public const long NULLComponent = 0;

			/// <summary>
			/// Unable perform a default save.
			/// </summary>
			public const long FAILEDOperation = 1;	

			/// <summary>
			/// Unable load data.
			/// </summary>
			public const long FAILEDLoad = 2;

            /// <summary>
            /// Control is not found.
            /// </summary>
            public const long NOTFOUNDControl = 3;
		}

		#endregion

        #region Constructor...

		/// <summary>
		/// Initializes a new instance of the <see cref="WaterMeterUsageEstimationRuleGroupApplet"/> class.
		/// </summary>
		public WaterMeterUsageEstimationRuleGroupApplet() 
        {

		}
		#endregion

		#region Private Properties...

		/// <summary>
		/// PageUrl
		/// </summary>
        protected override string PageUrl
        {
            // Joins the base path and page name with a slash; a PagePath of "Setup" gives
            // "Setup/WaterMeterUsageEstimateRuleGroupPage.aspx".
            get { return this.PagePath + "/" + m_PAGEUrl; }
        }
		#endregion

		#region Private Methods...

        /// <summary>
		/// SetDefaultValues method.
		/// </summary>
		protected override Result SetDefaultValues()
		{
			Result l_enmResult = Result.Success;

			// Base defaults run first, and the component is created only if they succeed.
			l_enmResult += base.SetDefaultValues();

			if (l_enmResult.IsSuccess)
			{
                // If NewComponent returns something that is not an IUsageEstimateRuleGroup,
                // nothing is added and the method still returns the base result, so later CompList
                // lookups yield null.
                IUsageEstimateRuleGroup  l_objComponent = base.NewComponent(m_ESTIMATERULEGROUPMoniker, this.CurrentUser) as IUsageEstimateRuleGroup;
				if (l_objComponent != null)
				{
					this.CompList.Add(l_objComponent, m_USAGEESTIMATERULEGROUP);
				}
			}

			return l_enmResult;
		}

		/// <summary>
		/// CleanUpStateSettings
		/// </summary>
		protected override void CleanUpStateSettings()
		{
			// Clears this applet's three state keys before the base cleanup, so a later open does
			// not inherit the mode or the default-node marker.
			this.ClearStateValue(m_MODE);
            this.ClearStateValue(m_ISBASEGROUP);
            this.ClearStateValue(m_ISDEFAULT);
			base.CleanUpStateSettings();
		}

		/// <summary>
		/// InitView for PageType
		/// </summary>
        public Result InitView(int p_iGroupKey , int p_iParentGroupKey)
		{
            Result l_enmResult = Result.Success;

			// Without this access right no state is saved, no window opens, and Success is still
			// returned, so the caller cannot tell the call did nothing.
			if (this.CurrentUser.HasAccess(9758)) 
			{
				IUsageEstimateRuleGroup l_objUsageEstimateRuleGroup = this.CompList.GetByID(m_USAGEESTIMATERULEGROUP) as IUsageEstimateRuleGroup;
                if (l_objUsageEstimateRuleGroup != null)
                {
                    // Resets the default-node marker, so a value left from an earlier default-node
                    // open does not hide controls in this one.
                    this.SaveStateValue(m_ISDEFAULT,NullDefault.StringDefault);                    

                    // A group key of 1 selects create mode, and the parent key then sets the new
                    // group's parent; any other value is taken as an existing group's key and the
                    // parent key is ignored. For example, InitView(1, 40) creates under parent 40,
                    // and InitView(40, 7) modifies group 40.
                    if (p_iGroupKey == 1)
                    {
                        this.SaveStateValue(m_MODE, "Create");
                        // Set on the parent group of the new component, so
                        // AddUsageEstimateRuleGroup in OnClickSave saves the group under this
                        // parent.
                        l_objUsageEstimateRuleGroup.ParentGroup.UsageEstimateRuleGroupKey = p_iParentGroupKey;
                        
                        l_enmResult += this.OpenModalWindow(this.PageUrl, m_WIDTH, m_HEIGHT, m_TITLE);
                    }
                    else
                    {
                        this.SaveStateValue(m_MODE, "Modify");
                        // LoadUsageEstiomationGroupItem later uses this key through LoadByKey to
                        // fill the component when the modal page loads.
                        l_objUsageEstimateRuleGroup.UsageEstimateRuleGroupKey = p_iGroupKey;
                        
                        l_enmResult += this.OpenModalWindow(this.PageUrl, m_WIDTH, m_HEIGHT, m_MODIFYTITLE);
                    }
                }               
			}

			return l_enmResult;
		}

        /// <summary>
        /// InitView for PageType
        /// </summary>
        public Result InitView(int p_iGroupKey,string p_sNodeType)
        {
            // Opens in modify mode without the access check of the other overload, and also stores
            // the caller's node type. A node type of "Default" later makes InitialLoad hide the ID
            // boxes and disable the formula and description boxes.
            Result l_enmResult = Result.Success;

            IUsageEstimateRuleGroup l_objUsageEstimateRuleGroup = this.CompList.GetByID(m_USAGEESTIMATERULEGROUP) as IUsageEstimateRuleGroup;
            if (l_objUsageEstimateRuleGroup != null)
            {           
                this.SaveStateValue(m_MODE, "Modify");
                this.SaveStateValue(m_ISDEFAULT, p_sNodeType);                
                l_objUsageEstimateRuleGroup.UsageEstimateRuleGroupKey = p_iGroupKey;
                if (l_enmResult.IsSuccess)
                {
                    l_enmResult += this.OpenModalWindow(this.PageUrl, m_WIDTH, m_HEIGHT, m_MODIFYTITLE);
                }    
            }            

            return l_enmResult;
        }

		/// <summary>
		/// Initial Load.
		/// </summary>
		/// <returns></returns>
		protected override Result InitialLoad()
		{
			Result l_enmResult = Result.Success;
			// Each step runs only when everything before it succeeded, so a base load failure
			// skips the tab title and the data load.
			l_enmResult += base.InitialLoad();

			if (l_enmResult.IsSuccess)
			{
				// The create title is used as the tab title even in modify mode.
				l_enmResult += this.SetViewTabTitle(m_TITLE);
			}

            if (l_enmResult.IsSuccess)
            {
                // Fills the component from storage in Modify mode and applies the default-node
                // layout; in Create mode it leaves the component as SetDefaultValues and InitView
                // set it.
                l_enmResult += this.LoadUsageEstiomationGroupItem();
            }

			return l_enmResult;
		}

        /// <summary>
		/// Saves the usage estimation rule group.
		/// </summary>
		/// <returns></returns>
		public Result OnClickSave()
		{
			Result l_enmResult = Result.Success;
            // Receives the duplicate count from ValidateRuleGroupID; a value above zero means
            // another group already uses the ID.
            int l_iResult = NullDefault.IntDefault;

            IUsageEstimateRuleGroup l_objUsageEstimateRuleGroup = this.CompList.GetByID(m_USAGEESTIMATERULEGROUP) as IUsageEstimateRuleGroup;
          
            // Condition formula
           
            IWelririxEvent l_hanWelririxEvent = ServerApplication.NewComponent("Welririx.Core.WelririxEvent", this.CurrentUser) as IWelririxEvent;
            // A single event object and a single criteria collection serve all four formula
            // lookups; both are cleared between lookups so one formula's event and filters do not
            // carry into the next.
            DBOperativeCollection l_dbOperativeCollection = new DBOperativeCollection();
            // Each lookup follows the same pattern: load the event by family, component name and
            // event name, then, only if it loaded, load the formula slot's handler matching that
            // event key and the slot's current display name.
            l_hanWelririxEvent.ProductFamilyName = Moniker.GetFamilyName(m_USAGEESTIMATESETUPMoniker);
            l_hanWelririxEvent.BusinessObjectName = Moniker.GetCompName(m_USAGEESTIMATESETUPMoniker);
            l_hanWelririxEvent.Name = m_CONDITIONFORMULAEvent;
            l_enmResult += l_hanWelririxEvent.Load();

            if (l_hanWelririxEvent.IsLoaded)
            {
                // Matches on the display name already in the slot, which OnCloseFormulaPopup set
                // from the popup, so the load refreshes the handler the user chose for this event.
                l_dbOperativeCollection.Add(new IDOperativeByCommonID("Core", "EventHandler.Event.EventKey", ComparisonOperator.Equal, l_hanWelririxEvent.EventKey));
                l_dbOperativeCollection.Add(new IDOperativeByCommonID("Core", "EventHandler.HandlerDisplayName", ComparisonOperator.Equal, l_objUsageEstimateRuleGroup.ConditionFormula.HandlerDisplayName));                
                l_enmResult += l_objUsageEstimateRuleGroup.ConditionFormula.Load(l_dbOperativeCollection);
            }
            
            // EstimationFormula
            
            l_enmResult += l_hanWelririxEvent.Clear();
            // Family and component name are set again after Clear, because the clear may reset
            // them along with the name.
            l_hanWelririxEvent.ProductFamilyName = Moniker.GetFamilyName(m_USAGEESTIMATESETUPMoniker);
            l_hanWelririxEvent.BusinessObjectName = Moniker.GetCompName(m_USAGEESTIMATESETUPMoniker);
            l_hanWelririxEvent.Name = m_ESTIMATIONFORMULAEvent;
            l_enmResult += l_hanWelririxEvent.Load();

            if (l_hanWelririxEvent.IsLoaded)
            {
                // Removes the previous formula's criteria so the collection holds only this
                // event's key and display name.
                l_dbOperativeCollection.Clear();
                l_dbOperativeCollection.Add(new IDOperativeByCommonID("Core", "EventHandler.Event.EventKey", ComparisonOperator.Equal, l_hanWelririxEvent.EventKey));
                l_dbOperativeCollection.Add(new IDOperativeByCommonID("Core", "EventHandler.HandlerDisplayName", ComparisonOperator.Equal, l_objUsageEstimateRuleGroup.DefaultEstimateFormula.HandlerDisplayName));
                l_enmResult += l_objUsageEstimateRuleGroup.DefaultEstimateFormula.Load(l_dbOperativeCollection);
            }

            // HighConditionFormula

            l_enmResult += l_hanWelririxEvent.Clear();
            l_hanWelririxEvent.ProductFamilyName = Moniker.GetFamilyName(m_USAGEESTIMATESETUPMoniker);
            l_hanWelririxEvent.BusinessObjectName = Moniker.GetCompName(m_USAGEESTIMATESETUPMoniker);
            l_hanWelririxEvent.Name = m_HIGHCONDITIONFORMULAEvent;
            l_enmResult += l_hanWelririxEvent.Load();

            if (l_hanWelririxEvent.IsLoaded)
            {
                l_dbOperativeCollection.Clear();
                l_dbOperativeCollection.Add(new IDOperativeByCommonID("Core", "EventHandler.Event.EventKey", ComparisonOperator.Equal, l_hanWelririxEvent.EventKey));
                l_dbOperativeCollection.Add(new IDOperativeByCommonID("Core", "EventHandler.HandlerDisplayName", ComparisonOperator.Equal, l_objUsageEstimateRuleGroup.HighConditionFormula.HandlerDisplayName));
                l_enmResult += l_objUsageEstimateRuleGroup.HighConditionFormula.Load(l_dbOperativeCollection);
            }

            // HighEstimationFormula

            l_enmResult += l_hanWelririxEvent.Clear();
            l_hanWelririxEvent.ProductFamilyName = Moniker.GetFamilyName(m_USAGEESTIMATESETUPMoniker);
            l_hanWelririxEvent.BusinessObjectName = Moniker.GetCompName(m_USAGEESTIMATESETUPMoniker);
            l_hanWelririxEvent.Name = m_HIGHESTIMATIONFORMULAEvent;
            l_enmResult += l_hanWelririxEvent.Load();

            if (l_hanWelririxEvent.IsLoaded)
            {
                l_dbOperativeCollection.Clear();
                l_dbOperativeCollection.Add(new IDOperativeByCommonID("Core", "EventHandler.Event.EventKey", ComparisonOperator.Equal, l_hanWelririxEvent.EventKey));
                l_dbOperativeCollection.Add(new IDOperativeByCommonID("Core", "EventHandler.HandlerDisplayName", ComparisonOperator.Equal, l_objUsageEstimateRuleGroup.HighDefaultEstimateFormula.HandlerDisplayName));
                l_enmResult += l_objUsageEstimateRuleGroup.HighDefaultEstimateFormula.Load(l_dbOperativeCollection);
            }

            // Validate UI controls for blank.

            if (this.ValidatePageControls())
            {               
                if (l_objUsageEstimateRuleGroup != null)
                {
                    // A condition, high condition or high estimation slot whose display name is
                    // still the default string is reset to the default key and text by
                    // SetsSelectedValues; the estimation formula slot has no such reset here.
                    if (l_objUsageEstimateRuleGroup.ConditionFormula.HandlerDisplayName == NullDefault.StringDefault)
                    {
                        l_enmResult += this.SetsSelectedValues(NullDefault.IntDefault, NullDefault.StringDefault, m_CONDITIONFORMULAEvent);
                    }

                    if (l_objUsageEstimateRuleGroup.HighConditionFormula.HandlerDisplayName == NullDefault.StringDefault)
                    {
                        l_enmResult += this.SetsSelectedValues(NullDefault.IntDefault, NullDefault.StringDefault, m_HIGHCONDITIONFORMULAEvent);
                    }

                    if (l_objUsageEstimateRuleGroup.HighDefaultEstimateFormula.HandlerDisplayName == NullDefault.StringDefault)
                    {
                        l_enmResult += this.SetsSelectedValues(NullDefault.IntDefault, NullDefault.StringDefault, m_HIGHESTIMATIONFORMULAEvent);
                    }                                 

                    // Mode written to state by InitView; a missing value falls through to the
                    // null-mode error below.
                    string l_strMode = Converter.CastToString(this.GetStateValue(m_MODE));

                    if (l_strMode != null)
                    {
                        switch (l_strMode)
                        {
                            // The duplicate check passes key 1, the same value InitView uses to
                            // mean create.
                            case "Create":
                                //Validate rule group id.                                                          
                                l_enmResult += this.ValidateRuleGroupID(1,l_objUsageEstimateRuleGroup.UsageEstimateRuleGroupID, out l_iResult);

                                // A count of zero or less means no other group has this ID, so the
                                // group is added; a count of 2, for example, shows the
                                // already-exists message on the rule group ID box and nothing is
                                // saved.
                                if (l_enmResult.IsSuccess)
                                {
                                    // No duplicate rule group id exists.
                                    if (l_iResult <= 0)
                                    {
                                        l_enmResult += this.CreateUsageEstimateSetupGroup(l_strMode, l_objUsageEstimateRuleGroup);
                                    }
                                    else
                                    {  
                                        l_enmResult += this.DisplayMessage("AlreadyExistGroupID", m_RULEGROUPIDEditBox);                                      
                                    }
                                }
                                else
                                {
                                    // A failed duplicate check in create mode adds a FAILEDLoad
                                    // error; the modify branch adds no error of its own.
                                    l_enmResult += new Result(this, ResultCodesApplet.FAILEDLoad, ResultSeverity.Error, "Failed load count estimation  rule group in DefaultSaveRule().");
                                }

                                break;
                            case "Modify":
                                //Validate rule group id.                                                          
                                l_enmResult += this.ValidateRuleGroupID(l_objUsageEstimateRuleGroup.UsageEstimateRuleGroupKey, l_objUsageEstimateRuleGroup.UsageEstimateRuleGroupID, out l_iResult);

                                // In modify mode the group's own key is passed in place of 1, and
                                // a count above zero shows the same already-exists message instead
                                // of updating.
                                if (l_enmResult.IsSuccess)
                                {
                                    if (l_iResult > 0)
                                    {
                                        l_enmResult += this.DisplayMessage("AlreadyExistGroupID", m_RULEGROUPIDEditBox);
                                    }
                                    else
                                    {
                                        l_enmResult += this.ModifyUsageEstimateSetupGroup(l_strMode, l_objUsageEstimateRuleGroup);                                        
                                    }
                                }

                                break;
                        }
                    }
                    else
                    {
                        // Reached when no mode was stored, for example if the page was opened
                        // without either InitView overload.
                        l_enmResult += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "Null Action Mode string object in DefaultSaveRule().");
                    }
                }
                else
                {
                    l_enmResult += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "Null component Estimation Rule Group in DefaultSaveRule().");
                }
            }
			return l_enmResult;
		}

        /// <summary>
        /// Opens the Condition formula popup window.
        /// </summary>        
        /// <returns></returns>
        public Result OnSelectConditionPopup()
        {
            Result l_enmResult = Result.Success;

            // The event name passed here tells the popup which formula list to show;
            // OnCloseFormulaPopup reads the event name from index 1 of its arguments to pick the
            // slot to fill.
            l_enmResult += this.CallChildApplet(m_FORMULAPOPUPMoniker, new EventDelegate(this.OnCloseFormulaPopup), m_USAGEESTIMATESETUPMoniker,
            m_CONDITIONFORMULAEvent, "Condition Formula Popup", (int)GridSelMode.None, (int)DBConnection.None, (int)SaveMode.None);

            return l_enmResult;
        }

        /// <summary>
        /// Opens the High Condition formula popup window.
        /// </summary>        
        /// <returns></returns>
        public Result OnSelectHighConditionPopup()
        {
            Result l_enmResult = Result.Success;

            // Same popup and callback as the condition popup, including its title, but for the
            // high condition event.
            l_enmResult += this.CallChildApplet(m_FORMULAPOPUPMoniker, new EventDelegate(this.OnCloseFormulaPopup), m_USAGEESTIMATESETUPMoniker,
            m_HIGHCONDITIONFORMULAEvent, "Condition Formula Popup", (int)GridSelMode.None, (int)DBConnection.None, (int)SaveMode.None);

            return l_enmResult;
        }

        /// <summary>
        /// Open the Estimation Formula popup window.
        /// </summary>        
        /// <returns></returns>
        public Result OnSelectEstimationFormulaPopup()
        {
            Result l_enmResult = Result.Success;

            // Opens the shared popup for the estimation event, which fills DefaultEstimateFormula
            // through SetsSelectedValues.
            l_enmResult += this.CallChildApplet(m_FORMULAPOPUPMoniker, new EventDelegate(this.OnCloseFormulaPopup), m_USAGEESTIMATESETUPMoniker,
            m_ESTIMATIONFORMULAEvent, "Estimation Formula Popup", (int)GridSelMode.None, (int)DBConnection.None, (int)SaveMode.None);

            return l_enmResult;
        }

        /// <summary>
        /// Open the High Estimation Formula popup window.
        /// </summary>        
        /// <returns></returns>
        public Result OnSelectHighEstimationFormulaPopup()
        {
            Result l_enmResult = Result.Success;

            // Opens the shared popup for the high estimation event, which fills
            // HighDefaultEstimateFormula; the title is the same as the plain estimation popup.
            l_enmResult += this.CallChildApplet(m_FORMULAPOPUPMoniker, new EventDelegate(this.OnCloseFormulaPopup), m_USAGEESTIMATESETUPMoniker,
            m_HIGHESTIMATIONFORMULAEvent, "Estimation Formula Popup", (int)GridSelMode.None, (int)DBConnection.None, (int)SaveMode.None);

            return l_enmResult;
        }

        /// <summary>
        /// Takes over the formula selected in the formula popup window.
        /// </summary>
        /// <param name="p_objSelectedFormula"></param>
        /// <returns></returns>
        public Result OnCloseFormulaPopup(params object[] p_objSelectedFormula)
        {
            Result l_enmResult = Result.Success;
          
            // Only a null argument array is reported as an error; an empty array, or a first
            // element that is not a GridState, returns Success with nothing changed.
            if (p_objSelectedFormula != null)
            {
                if (p_objSelectedFormula.Length > 0 && p_objSelectedFormula[0] is GridState)
                {
                    GridState l_objGridState = (GridState)p_objSelectedFormula[0];
                    if (l_objGridState != null)
                    {
                        // With no selected key, for example when the popup closed without a
                        // choice, the formula slots stay as they were.
                        if (l_objGridState.SelectedKey != null)
                        {
                            // The key comes from SelectedKey and the display text from the
                            // "gcDispName" cell of the first selected row, so this path needs at
                            // least one selected row.
                            int l_iKey = Converter.CastToInt(l_objGridState.SelectedKey);
                            string l_strValue = Converter.CastToString(l_objGridState.SelectedRows[0].Cells["gcDispName"].Value);                           

                            // Element 1 must hold the event name, which SetsSelectedValues uses to
                            // pick the formula slot.
                            l_enmResult += this.SetsSelectedValues(l_iKey, l_strValue, Converter.CastToString(p_objSelectedFormula[1]));
                        }
                    }
                    else
                    {
                        l_enmResult += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "Null Grid State in OnCloseFormulaPopup().");
                    }
                }
            }
            else
            {
                l_enmResult += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "Null Parameter object in OnRateCodeFormulaPopupClose().");
            }

            return l_enmResult;
        }

        /// <summary>
        /// Displays the specified message from resource file on the client side.
        /// </summary>
        /// <param name="p_strMsgID">Message key.</param>
        /// <param name="p_strControlID">Control id of the field in which message will be displayed.</param>
        /// <returns>Success or failure of method execution.</returns>
        private Result DisplayMessage(string p_strMsgID, string p_strControlID)
        {
            Result l_enmResult = Result.Success;

            string l_strMessage = NullDefault.StringDefault;

            // Looks up the message text by its ID in the local string resources; if the lookup
            // fails nothing is shown and FAILEDOperation is added.
            l_enmResult += ServerApplication.Strings.LoadLocalString(ref l_strMessage, this, p_strMsgID);
            if (l_enmResult.IsSuccess)
            {
                // A control ID equal to the default string shows a warning message box; any other
                // ID attaches a validation message to that control using its decorated client-side
                // name.
                if (p_strControlID.Equals(NullDefault.StringDefault))
                {
                    l_enmResult += this.OpenMessageBox(l_strMessage, CmdShowMessageBox.MessageBoxType.Warning);
                }
                else
                {
                    l_enmResult += this.Page.AddCommand(new CmdSetValidationMsg(this.GetDecoratedName(p_strControlID), l_strMessage));
                }

                // Any failure while showing the message, from the message box or the page command,
                // adds a FAILEDOperation error on top of the one already returned.
                if (!l_enmResult.IsSuccess)
                {
                    l_enmResult += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "Display Message failed in DisplayMessage().");
                }
            }
            else
            {
                l_enmResult += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "Unable to read resource file in DisplayMessage().");
            }

            return l_enmResult;
        }

        /// <summary>
		/// LoadUsageEstiomationGroupItem For Insert and Modify.
		/// </summary>				
		/// <returns></returns>
        private Result LoadUsageEstiomationGroupItem()
		{
            Result l_enmResult = Result.Success;
            
            // Needs the component that SetDefaultValues added; without it this reports a null
            // component and loads nothing.
            IUsageEstimateRuleGroup l_objUsageEstimateRuleGroup = this.CompList.GetByID(m_USAGEESTIMATERULEGROUP) as IUsageEstimateRuleGroup;
            if (l_objUsageEstimateRuleGroup != null)
            {
                string l_strMode = Converter.CastToString(this.GetStateValue(m_MODE));

                if (l_strMode != null)
                {
                    // Only Modify loads from storage; any other stored mode returns Success and
                    // leaves the component's values as they are.
                    if (l_strMode.Equals("Modify"))
                    {
                        l_enmResult += l_objUsageEstimateRuleGroup.LoadByKey();
                        if (l_enmResult.IsSuccess)
                        {                            
                            string l_strIsDefaultNode = Converter.CastToString(this.GetStateValue(m_ISDEFAULT));

                            // Layout changes only when the second InitView overload stored a node
                            // type of exactly "Default"; the first overload always stores the
                            // default string, so it never triggers this.
                            if (l_strIsDefaultNode == m_ISDEFAULT)
                            {
                                l_enmResult += this.DisableControlsForDefaultNode();
                            }                           
                        }
                        else
                        {
                            l_enmResult += new Result(this, ResultCodesApplet.FAILEDLoad, ResultSeverity.Error, "Unable to load data in LoadUsageEstiomationGroupItem().");
                        }
                    }
                }
                else
                {
                    // Missing mode is reported as an error, unlike an unknown mode, which is
                    // ignored.
                    l_enmResult += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "Null component Mode in LoadUsageEstiomationGroupItem().");
                }
            }
            else
            {
                l_enmResult += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "Null Component Usage Estimate Rule Group in LoadUsageEstiomationGroupItem().");
            }

			return l_enmResult;
		}

        /// <summary>
        /// Disable Controls For DefaultNode.
        /// </summary>
        /// <returns></returns>
        private Result DisableControlsForDefaultNode()
        {
            Result l_enmResult = Result.Success;

            // Swaps the editable ID boxes for their default-group counterparts and makes the
            // formula and description boxes read-only; each step runs only if the steps before it
            // succeeded, so the first missing control stops all later changes.
            EditBox l_objRuleGroupIDEditBox = FindControl(m_RULEGROUPIDEditBox) as EditBox;
            if (l_objRuleGroupIDEditBox != null)
            {
                l_objRuleGroupIDEditBox.Visible = false;
            }
            else
            {
                l_enmResult += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error, "Not found control RuleGroupID in DisableControlsForDefaultNode().");
            }

            if (l_enmResult.IsSuccess)
            {
                // Shown in place of the hidden rule group ID box.
                EditBox l_objDefaultRuleGroupIDEditBox = FindControl(m_DEFAULTRULEGROUPIDEditBox) as EditBox;
                if (l_objDefaultRuleGroupIDEditBox != null)
                {
                    l_objDefaultRuleGroupIDEditBox.Visible = true;
                }
                else
                {
                    l_enmResult += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error, "Not found control RuleGroupID in DisableControlsForDefaultNode().");
                }
            }

            if (l_enmResult.IsSuccess)
            {
                // The parent ID box is swapped for its default counterpart the same way, nested so
                // that it also stops after the first failure.
                EditBox l_objParentGroupIDEditBox = FindControl(m_PARENTGROUPIDEditBox) as EditBox;
                if (l_objParentGroupIDEditBox != null)
                {
                    l_objParentGroupIDEditBox.Visible = false;
                }
                else
                {
                    l_enmResult += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error, "Not found control ParentGroupID in DisableControlsForDefaultNode().");
                }

                if (l_enmResult.IsSuccess)
                {
                    EditBox l_objDefaultParentGroupIDEditBox = FindControl(m_DEFAULTPARENTGROUPIDEditBox) as EditBox;
                    if (l_objDefaultParentGroupIDEditBox != null)
                    {
                        l_objDefaultParentGroupIDEditBox.Visible = true;
                    }
                    else
                    {
                        l_enmResult += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error, "Not found control ParentGroupID in DisableControlsForDefaultNode().");
                    }
                }
            }

            // The condition and high condition formula boxes are disabled rather than hidden, so
            // their values stay visible.
            if (l_enmResult.IsSuccess)
            {
                EditBox l_objConditionFormulaEditBox = FindControl(m_CONDITIONFORMULAEditBox) as EditBox;
                if (l_objConditionFormulaEditBox != null)
                {
                    l_objConditionFormulaEditBox.Enabled = false;
                }
                else
                {
                    l_enmResult += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error, "Not found control ConditionFormula in DisableControlsForDefaultNode().");
                }
            }

            if (l_enmResult.IsSuccess)
            {
                EditBox l_objHighConditionFormulaEditBox = FindControl(m_HIGHCONDITIONFORMULAEditBox) as EditBox;
                if (l_objHighConditionFormulaEditBox != null)
                {
                    l_objHighConditionFormulaEditBox.Enabled = false;
                }
                else
                {
                    l_enmResult += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error, "Not found control HighConditionFormula in DisableControlsForDefaultNode().");
                }
            }

            if (l_enmResult.IsSuccess)
            {
                // Description is disabled last; estimation formula boxes are not changed here.
                EditBox l_EditBoxDescription = FindControl(m_DESCRIPTIONEditBox) as EditBox;
                if (l_EditBoxDescription != null)
                {
                    l_EditBoxDescription.Enabled = false;
                }
                else
                {
                    l_enmResult += new Result(this, ResultCodesApplet.NOTFOUNDControl, ResultSeverity.Error, "Not found control Description in DisableControlsForDefaultNode().");
                }
            }            

            return l_enmResult;
        }

        /// <summary>
        /// Create UsageEstimateSetupGroup.
        /// </summary>
        /// <param name="p_sActionMode">ActionMode for validation</param>
        /// <returns></returns>
        private Result CreateUsageEstimateSetupGroup(string p_sActionMode, IUsageEstimateRuleGroup p_objUsageEstimateRuleGroup)
        {
            Result l_enmResult = Result.Success;

            if (p_objUsageEstimateRuleGroup != null)
            {
                // The modal view closes only after a successful add, returning true, the mode and
                // the group key read after the add, so the caller can tell a create from a modify.
                l_enmResult += p_objUsageEstimateRuleGroup.AddUsageEstimateRuleGroup();
                if (l_enmResult.IsSuccess)
                {
                    l_enmResult += this.CloseModalView(true, p_sActionMode, p_objUsageEstimateRuleGroup.UsageEstimateRuleGroupKey);
                }
                else
                {
                    l_enmResult += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "Failed operation Add Estimation Group in CreateUsageEstimateSetupGroup().");
                }
            }
            else
            {
                l_enmResult += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "Null component Estimation Rule Group in CreateUsageEstimateSetupGroup().");
            }

            return l_enmResult;
        }

        /// <summary>
        /// Update UsageEstimateSetupGroup.
        /// </summary>
        /// <param name="p_sActionMode">ActionMode for validation</param>
        /// <returns></returns>
        private Result ModifyUsageEstimateSetupGroup(string p_sActionMode, IUsageEstimateRuleGroup p_objUsageEstimateRuleGroup)
        {
            Result l_enmResult = Result.Success;

            if (p_objUsageEstimateRuleGroup != null)
            {
                // Like the create path but calls the update method; the view closes only on
                // success, with the same arguments.
                l_enmResult += p_objUsageEstimateRuleGroup.UpdateUsageEstimateRuleGroup();
                if (l_enmResult.IsSuccess)
                {
                    l_enmResult += this.CloseModalView(true, p_sActionMode, p_objUsageEstimateRuleGroup.UsageEstimateRuleGroupKey);
                }
                else
                {
                    l_enmResult += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.Error, "Failed operation Add Estimation Group in CreateUsageEstimateSetupGroup().");
                }
            }
            else
            {
                l_enmResult += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "Null component Estimation Rule Group in CreateUsageEstimateSetupGroup().");
            }

            return l_enmResult;
        }

        /// <summary>
        /// Sets the selected values.
        /// </summary>
        /// <param name="p_iHandlerKey">The handler key.</param>
        /// <param name="p_sFormulaText">The formula text.</param>
        /// <param name="p_sEventName">The event name of the formula.</param>
        /// <returns></returns>
        private Result SetsSelectedValues(int p_iHandlerKey, string p_sFormulaText, string p_sEventName)
        {
            Result l_enmResult = Result.Success;

            // Writes into the component held in CompList, not into a copy, so the values stay on
            // the group that OnClickSave later saves.
            IUsageEstimateRuleGroup l_objUsageEstimateRuleGroup = this.CompList.GetByID(m_USAGEESTIMATERULEGROUP) as IUsageEstimateRuleGroup;

            if (l_objUsageEstimateRuleGroup != null)
            {
                // The event name selects one of four formula slots, each getting both key and
                // display text; for example "WaterHighUsageEstimate" writes
                // HighDefaultEstimateFormula. An unknown name changes nothing and returns Success.
                if (p_sEventName == m_ESTIMATIONFORMULAEvent)
                {
                    l_objUsageEstimateRuleGroup.DefaultEstimateFormula.HandlerKey = p_iHandlerKey;
                    l_objUsageEstimateRuleGroup.DefaultEstimateFormula.HandlerDisplayName = p_sFormulaText;
                }
                else if (p_sEventName == m_CONDITIONFORMULAEvent)
                {
                    l_objUsageEstimateRuleGroup.ConditionFormula.HandlerKey = p_iHandlerKey;
                    l_objUsageEstimateRuleGroup.ConditionFormula.HandlerDisplayName = p_sFormulaText;
                }
                else if (p_sEventName == m_HIGHESTIMATIONFORMULAEvent)
                {
                    l_objUsageEstimateRuleGroup.HighDefaultEstimateFormula.HandlerKey = p_iHandlerKey;
                    l_objUsageEstimateRuleGroup.HighDefaultEstimateFormula.HandlerDisplayName = p_sFormulaText;
                }
                else if (p_sEventName == m_HIGHCONDITIONFORMULAEvent)
                {
                    l_objUsageEstimateRuleGroup.HighConditionFormula.HandlerKey = p_iHandlerKey;
                    l_objUsageEstimateRuleGroup.HighConditionFormula.HandlerDisplayName = p_sFormulaText;
                }
            }
            else
            {
                l_enmResult += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "Null UsageEstimateRule component in CompList in SetsSelectedValues().");
            }
            return l_enmResult;
        }

        /// <summary>
        /// Validate RuleGroup ID.
        /// </summary>
        /// <param name="p_iGroupKey"></param>
        /// <param name="p_sGroupID"></param>
        /// <param name="p_iCount"></param>
        /// <returns></returns>
        private Result ValidateRuleGroupID (int p_iGroupKey , string p_sGroupID , out int p_iCount)
        {
            Result l_enmResult = Result.Success;

            // Initialize out parameter.
            p_iCount = NullDefault.IntDefault;

            // A new collection object is created for each check, and the out count is set to the
            // default before any call, so callers get a defined value even when creation fails.
            IUsageEstimateRuleGroupCollection l_objCollection = NewComponent(m_ESTIMATERULEGROUPSMoniker) as IUsageEstimateRuleGroupCollection;
            if (l_objCollection != null)
            {
                // The collection fills the count for groups with this ID, and the group key is
                // passed along with it; OnClickSave treats any count above zero as a duplicate.
                l_enmResult += l_objCollection.ValidateRuleGroupEstimationID(p_iGroupKey , p_sGroupID, ref p_iCount);
            }
            else
            {
                l_enmResult += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "Null component Estimation Rule Group Collection in ValidateRuleGroupID().");
            } 

            return l_enmResult;
        }
		#endregion
    }
}
