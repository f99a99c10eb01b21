/*
 * Runs a modal dialog that creates or modifies one water usage estimation rule, kept in CompList
 * under a single ID for the dialog's lifetime. SetDefaultValues creates the rule component.
 * InitView then primes it with a group key or a rule key, stores "Create" or "Modify" in state and
 * opens the page, whose InitialLoad loads the rule or its group and fills a locked
 * calculation-order drop-down. Four popup handlers open one formula picker, and its callback
 * writes the chosen handler key and display name into one of four formula slots, selected by event
 * name. OnClickSave re-resolves each formula by event and display name, checks that the rule ID is
 * unique (and, on create, that the calculation order is free), then adds or updates the rule and
 * closes the view.
 */
using System;
using System.Data;
using System.Web;
using System.Web.UI;
using Welririx.Core;
using Welririx.Core.Data;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.Events;
using Welririx.UI.Web.Controls;
using Welririx.UI.Web.Controls.DataControls;
using Welririx.Core.Business.BusinessData;

namespace Welririx.MeterManagement.Water
{
	/// <summary>
	/// Child applet whose page controls bind to the rule component; every handler below fetches
	/// that component from CompList by m_USAGEESTIMATERULE rather than holding it in a field.
	/// </summary>
	public class WaterMeterUsageEstimationRuleApplet : Welririx.UI.Web.ChildVisualApplet
	{
		#region Private Constants
		//Monikers
		private const string m_ESTIMATERULEMoniker					= "Welririx.MeterManagement.Water.UsageEstimateRule";
		private const string m_USAGEESTIMATERULESMoniker			= "Welririx.MeterManagement.Water.UsageEstimateRuleCollection";
		private const string m_ESTIMATERULESMoniker					= "Welririx.MeterManagement.Water.UsageEstimateRuleCollection";
		/// <summary>
		/// Formula picker applet opened by all four popup handlers; it calls back into
		/// OnCloseFormulaPopup.
		/// </summary>
		private const string m_FORMULAPOPUPMoniker					= "Welririx.MeterManagement.Water.WaterMeterUsageEstimationFormulaPopupApplet";
		/// <summary>
		/// Split into family and component name to locate the formula events in OnClickSave, and
		/// passed to the formula picker when it opens.
		/// </summary>
		private const string m_USAGEESTIMATESETUPMoniker			= "Welririx.MeterManagement.Water.UsageEstimateSetup";
		//Body Local Parameters
		private const string m_MODE									= "Mode";
		//Components Identifier
		private const string m_USAGEESTIMATERULE					= "UsageEstimateRule";
		//Events name
		private const string m_CONDITIONFORMULAEvent				= "WaterUsageEstimateCondition";
		private const string m_ESTIMATIONFORMULAEvent				= "WaterUsageEstimate";
		private const string m_HIGHCONDITIONFORMULAEvent			= "WaterHighUsageEstimateCondition";
		private const string m_HIGHESTIMATIONFORMULAEvent			= "WaterHighUsageEstimate";
		//Body Local Constant
		private const string m_PAGEUrl								= "WaterMeterUsageEstimateRulePage.aspx";
		/// <summary>
		/// Full URL of the dialog page, built from the base page path.
		/// </summary>
		protected override string PageUrl {get { return base.PagePath + "/" + m_PAGEUrl;}}
		private const string m_TITLE								= "Create Usage Estimation Rule";
		private const string m_MODIFYTITLE							= "Modify Usage Estimation Rule";
		/// <summary>
		/// Pixel size of the modal window, shared by the create and modify paths.
		/// </summary>
		private const int m_WIDTH									= 650;
		private const int m_HEIGHT									= 700;
		//Constants for Page controls
		//TextEdits
		private const string m_RULEIDEditBox						= "ebRuleID";
		//DropDowns
		private const string m_CALORDERDropDownBox					= "ddbCalOrder";
		//CheckBox
		private const string m_ISEXCEPTIONRULECheckBox				= "chkIsExceptionRule";
		//EditBox
		private const string m_EXCEPTIONDESCRIPTIONEditBox			= "ebExceptionDescription";
		//Body Local Parameters
		private const string m_CREATE								= "Create";
		private const string m_MODIFY								= "Modify";

		#endregion

		#region Constructors
		public WaterMeterUsageEstimationRuleApplet()
		{
		}
		#endregion

		#region Public Methods

		/// <summary>
		/// Creates the rule only after the base defaults succeed; if NewComponent gives no
		/// IUsageEstimateRule, nothing is added and later handlers report a null component.
		/// </summary>
		protected override Result SetDefaultValues()
		{
			Result l_res = Result.Success;
			l_res += base.SetDefaultValues();
			if (l_res.IsSuccess)
			{
				IUsageEstimateRule l_iEstimateRule = NewComponent(m_ESTIMATERULEMoniker, this.CurrentUser) as IUsageEstimateRule;
				if (l_iEstimateRule != null)
					CompList.Add(l_iEstimateRule, m_USAGEESTIMATERULE);
			}
			return l_res;
		}

		/// <summary>
		/// Drops the stored mode before the base clean-up, so a later InitView starts without a
		/// stale mode.
		/// </summary>
		protected override void CleanUpStateSettings()
		{
			ClearStateValue(m_MODE);
			base.CleanUpStateSettings();
		}
		#endregion 

		#region Public Ajax Methods

		/// <summary>
		/// Prepares the shared rule component and opens the dialog; the component and the mode
		/// state must be set here before the page loads.
		/// </summary>
		public Result InitView(int p_iUsageEstimateRuleKey, int p_iUsageEstimateGroupKey)
		{
			Result l_res = Result.Success;

			//Intializing UsageGrouop instance key
			IUsageEstimateRule l_iUsageEstimateRule = CompList.GetByID(m_USAGEESTIMATERULE) as IUsageEstimateRule;
			if (l_iUsageEstimateRule != null)
			{
				// A rule key of exactly 1 takes the create path: the rule is cleared and given
				// only its group key, which LoadUsageEstiomationRule later loads. Any other value
				// is treated as an existing rule key for LoadByKey.
				if (p_iUsageEstimateRuleKey == 1)
				{
					l_iUsageEstimateRule.Clear();
					l_iUsageEstimateRule.UsageEstimateRuleGroup.UsageEstimateRuleGroupKey = p_iUsageEstimateGroupKey;
					
					// The mode is saved before the window opens so the page's InitialLoad can read
					// it.
					SaveStateValue(m_MODE, m_CREATE);
					l_res += OpenModalWindow(PageUrl, m_WIDTH, m_HEIGHT, m_TITLE);
				}
				else 
				{
					l_iUsageEstimateRule.UsageEstimateRuleKey = p_iUsageEstimateRuleKey;
					
					SaveStateValue(m_MODE, m_MODIFY);
					l_res += OpenModalWindow(PageUrl, m_WIDTH, m_HEIGHT, m_MODIFYTITLE);
				}

			}
			return l_res;
		}

		#endregion

		#region Class Parameters Structure
		/// <summary>
		/// Codes attached to the fatal Result objects this applet creates.
		/// </summary>
		public struct ResultCodesApplet
		{
			public const long NULLComponent					= 0;
			public const long FAILEDOperation				= 1;
			public const long NOTFOUNDControl				= 0x2;
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// The rule is loaded only when the base load succeeded.
		/// </summary>
		protected override Welririx.Core.Result InitialLoad()
		{
			Welririx.Core.Result l_res = Result.Success;

			l_res += base.InitialLoad();
			if(l_res.IsSuccess)
			{
				l_res += LoadUsageEstiomationRule();
			}
			return l_res;
		}
		#endregion

		#region Ajax Handlers
		/// <summary>
		/// Handles Save. The first part refreshes the four formula handlers whatever the validation
		/// outcome; the second part validates, then adds or updates the rule.
		/// </summary>
		public Result OnClickSave()
		{
			Result l_res = Result.Success;

			// One event object is reused for all four lookups; each lookup clears it, sets family,
			// component and event name, then loads.
			IWelririxEvent l_iHanEvent = ServerApplication.NewComponent("Welririx.Core.WelririxEvent",base.CurrentUser) as IWelririxEvent;
			IUsageEstimateRule l_iUsageEstimateRule = CompList.GetByID(m_USAGEESTIMATERULE) as IUsageEstimateRule;
			DBOperativeCollection l_iDBOperativeCollection = new DBOperativeCollection();

			l_iHanEvent.ProductFamilyName				= Welririx.Core.Business.Moniker.GetFamilyName(m_USAGEESTIMATESETUPMoniker);
			l_iHanEvent.BusinessObjectName				= Welririx.Core.Business.Moniker.GetCompName(m_USAGEESTIMATESETUPMoniker);
			l_iHanEvent.Name							= m_CONDITIONFORMULAEvent;

			l_res += l_iHanEvent.Load();
			if(l_iHanEvent.IsLoaded)
			{
				// The formula's handler is found by the event key plus the display name already on
				// the rule, so the stored display name is what decides which handler is loaded. If
				// the event fails to load, that formula is left as it was.
				l_iDBOperativeCollection.Add(new IDOperativeByCommonID("Core", "EventHandler.Event.EventKey",			ComparisonOperator.Equal,	l_iHanEvent.EventKey));
				l_iDBOperativeCollection.Add(new IDOperativeByCommonID("Core", "EventHandler.HandlerDisplayName",		ComparisonOperator.Equal,	l_iUsageEstimateRule.ConditionFormula.HandlerDisplayName));

				l_res += l_iUsageEstimateRule.ConditionFormula.Load(l_iDBOperativeCollection);
			}

			l_res += l_iHanEvent.Clear();
			l_iHanEvent.ProductFamilyName				= Welririx.Core.Business.Moniker.GetFamilyName(m_USAGEESTIMATESETUPMoniker);
			l_iHanEvent.BusinessObjectName				= Welririx.Core.Business.Moniker.GetCompName(m_USAGEESTIMATESETUPMoniker);
			l_iHanEvent.Name							= m_ESTIMATIONFORMULAEvent;

			l_res += l_iHanEvent.Load();
			if(l_iHanEvent.IsLoaded)
			{
				// The filter collection is emptied so the previous event's filters don't carry
				// into this query.
				l_iDBOperativeCollection.Clear();
				l_iDBOperativeCollection.Add(new IDOperativeByCommonID("Core", "EventHandler.Event.EventKey",			ComparisonOperator.Equal,	l_iHanEvent.EventKey));
				l_iDBOperativeCollection.Add(new IDOperativeByCommonID("Core", "EventHandler.HandlerDisplayName",		ComparisonOperator.Equal,	l_iUsageEstimateRule.UsageEstimateFormula.HandlerDisplayName));

				l_res += l_iUsageEstimateRule.UsageEstimateFormula.Load(l_iDBOperativeCollection);
			}


			l_res += l_iHanEvent.Clear();
			l_iHanEvent.ProductFamilyName				= Welririx.Core.Business.Moniker.GetFamilyName(m_USAGEESTIMATESETUPMoniker);
			l_iHanEvent.BusinessObjectName				= Welririx.Core.Business.Moniker.GetCompName(m_USAGEESTIMATESETUPMoniker);
			l_iHanEvent.Name							= m_HIGHCONDITIONFORMULAEvent;

			l_res += l_iHanEvent.Load();
			if(l_iHanEvent.IsLoaded)
			{
				l_iDBOperativeCollection.Clear();
				l_iDBOperativeCollection.Add(new IDOperativeByCommonID("Core", "EventHandler.Event.EventKey",			ComparisonOperator.Equal,	l_iHanEvent.EventKey));
				l_iDBOperativeCollection.Add(new IDOperativeByCommonID("Core", "EventHandler.HandlerDisplayName",		ComparisonOperator.Equal,	l_iUsageEstimateRule.HighConditionFormula.HandlerDisplayName));

				l_res += l_iUsageEstimateRule.HighConditionFormula.Load(l_iDBOperativeCollection);
			}

			l_res += l_iHanEvent.Clear();
			l_iHanEvent.ProductFamilyName				= Welririx.Core.Business.Moniker.GetFamilyName(m_USAGEESTIMATESETUPMoniker);
			l_iHanEvent.BusinessObjectName				= Welririx.Core.Business.Moniker.GetCompName(m_USAGEESTIMATESETUPMoniker);
			l_iHanEvent.Name							= m_HIGHESTIMATIONFORMULAEvent;

			l_res += l_iHanEvent.Load();
			if(l_iHanEvent.IsLoaded)
			{
				l_iDBOperativeCollection.Clear();
				l_iDBOperativeCollection.Add(new IDOperativeByCommonID("Core", "EventHandler.Event.EventKey",			ComparisonOperator.Equal,	l_iHanEvent.EventKey));
				l_iDBOperativeCollection.Add(new IDOperativeByCommonID("Core", "EventHandler.HandlerDisplayName",		ComparisonOperator.Equal,	l_iUsageEstimateRule.HighUsageEstimateFormula.HandlerDisplayName));

				l_res += l_iUsageEstimateRule.HighUsageEstimateFormula.Load(l_iDBOperativeCollection);
			}

			// Nothing is saved unless the page controls pass validation; the formula loads above
			// have already run either way.
			if(ValidatePageControls()) // Validate user controls
			{
				string l_sMode = NullDefault.StringDefault;
				int l_iOutValue = NullDefault.IntDefault;
				if (l_iUsageEstimateRule != null)
				{
					IUsageEstimateRuleCollection l_iUsageEstimateRuleCollection = NewComponent(m_ESTIMATERULESMoniker, this.CurrentUser) as IUsageEstimateRuleCollection;
					if (l_iUsageEstimateRuleCollection != null)
					{						
						// A rule not flagged as an exception is saved with an empty exception
						// description.
						if (!l_iUsageEstimateRule.IsException)
							l_iUsageEstimateRule.ExceptionDescription = NullDefault.StringDefault;

						// l_iOutValue is filled by the uniqueness check, and zero is taken below
						// as "rule ID not in use". In create mode the same variable is then
						// overwritten by the calculation-order count.
						l_res += l_iUsageEstimateRuleCollection.ValidateUniqueEstimateRule(l_iUsageEstimateRule.UsageEstimateRuleID, l_iUsageEstimateRule.UsageEstimateRuleKey, ref l_iOutValue);
						if (l_res.IsSuccess)
						{
							// Formulas with an empty display name are reset to the default key and
							// empty name. The estimation formula is not reset here.
							if (l_iUsageEstimateRule.ConditionFormula.HandlerDisplayName == NullDefault.StringDefault)
								l_res += SetsSelectedValues(NullDefault.IntDefault, NullDefault.StringDefault, m_CONDITIONFORMULAEvent); 
							if (l_iUsageEstimateRule.HighConditionFormula.HandlerDisplayName == NullDefault.StringDefault)
								l_res += SetsSelectedValues(NullDefault.IntDefault, NullDefault.StringDefault, m_HIGHCONDITIONFORMULAEvent);
							if (l_iUsageEstimateRule.HighUsageEstimateFormula.HandlerDisplayName == NullDefault.StringDefault)
								l_res += SetsSelectedValues(NullDefault.IntDefault, NullDefault.StringDefault, m_HIGHESTIMATIONFORMULAEvent);
							// The mode stored by InitView picks the branch; any other value saves
							// nothing.
							l_sMode = Converter.CastToString(GetStateValue(m_MODE));
							if (l_sMode == m_CREATE)
							{
								if (l_iOutValue == 0)
								{
									// The rule is added only when the returned count differs from
									// the chosen order. For example, an order of 4 with a count of
									// 3 adds the rule, while a count of 4 shows
									// "AlreadyExistCalcOrder" on the drop-down.
									l_res += CountCalcOrder(l_iUsageEstimateRule.CalculationOrder, l_iUsageEstimateRule.UsageEstimateRuleGroup.UsageEstimateRuleGroupKey, out l_iOutValue);
									if (l_res.IsSuccess)
									{
										if (l_iOutValue != l_iUsageEstimateRule.CalculationOrder)
										{
											l_res += l_iUsageEstimateRule.AddUsageEstimateRule();
											if (l_res.IsSuccess)
												l_res += CloseModalView(true, l_sMode, l_iUsageEstimateRule.UsageEstimateRuleID);
											else 
												l_res += new Result(this, 0x1, ResultSeverity.SevFatal, "Enable to create new Estimation Rule in OnClickSave().");
										}
										else 
											DisplayMessage("AlreadyExistCalcOrder", m_CALORDERDropDownBox);
									}
									else 
										l_res += new Result(this, 0x1, ResultSeverity.SevFatal, "Failed operation count calculation order in OnClickSave().");
								}
								else 
									l_res += DisplayMessage("AlreadyExist", m_RULEIDEditBox);
							}
							else if (l_sMode == m_MODIFY)
							{
								// Modify checks only rule-ID uniqueness, since the order drop-down
								// is fixed to the rule's existing value.
								if (l_iOutValue == 0)
								{
									l_res += l_iUsageEstimateRule.UpdateUsageEstimateRule();
									if (l_res.IsSuccess)
										l_res += CloseModalView(true, l_sMode, l_iUsageEstimateRule.UsageEstimateRuleID);
									else 
										l_res += new Result(this, 0x1, ResultSeverity.SevFatal, "Enable to Update Estimation Rule in OnClickSave().");
								}
								else 
									l_res += DisplayMessage("AlreadyExist", m_RULEIDEditBox);
							}
						}
					}
					else 
						l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.SevFatal, "Null Component Usage Estimate Rule collection in OnClickSave().");
				}
				else 
					l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.SevFatal, "Null Component Estimation Rule in OnClickSave().");
			}

			return l_res;
		}

		/// <summary>
		/// Mirrors the exception check box onto the description box by sending an enable or disable
		/// command to the page.
		/// </summary>
		public Result OnSelectCheckBox()
		{
			Result l_res = Result.Success;

			IUsageEstimateRule l_iUsageEstimateRule = CompList.GetByID(m_USAGEESTIMATERULE) as IUsageEstimateRule;
			if (l_iUsageEstimateRule != null)
			{
				if (l_iUsageEstimateRule.IsException)
				{	
					// Attribute commands are queued on the page rather than changing the control
					// directly.
					l_res += this.Page.AddCommand(new CmdSetControlAttribute(m_EXCEPTIONDESCRIPTIONEditBox, "enabled", true));
				}
				else 
				{					
					l_res += this.Page.AddCommand(new CmdSetControlAttribute(m_EXCEPTIONDESCRIPTIONEditBox, "enabled", false));
				}
			}
			else 
				l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.SevFatal, "Null Component Estimation Rule Group in OnSelectCheckBox().");

			return l_res;
		}

		/// <summary>
		/// The four popup handlers differ only in the event name and title passed to the picker;
		/// grid selection, connection and save modes are all None.
		/// </summary>
		public Result OnClickPopupConditionFormula()
		{
			Result l_res = Result.Success;
			l_res += this.CallChildApplet(m_FORMULAPOPUPMoniker, new EventDelegate(OnCloseFormulaPopup), m_USAGEESTIMATESETUPMoniker,m_CONDITIONFORMULAEvent,"Condition Formula Popup", (int)GridSelMode.None, (int)DBConnection.None, (int)SaveMode.None);
			return l_res;
		}

		public Result OnClickPopupHighConditionFormula()
		{
			Result l_res = Result.Success;
			l_res += this.CallChildApplet(m_FORMULAPOPUPMoniker, new EventDelegate(OnCloseFormulaPopup), m_USAGEESTIMATESETUPMoniker,m_HIGHCONDITIONFORMULAEvent,"Condition Formula Popup", (int)GridSelMode.None, (int)DBConnection.None, (int)SaveMode.None);
			return l_res;
		}

		public Result OnClickPopupEstimationFormula()
		{
			Result l_res = Result.Success;
			l_res += this.CallChildApplet(m_FORMULAPOPUPMoniker, new EventDelegate(OnCloseFormulaPopup), m_USAGEESTIMATESETUPMoniker,m_ESTIMATIONFORMULAEvent,"Estimation Formula Popup", (int)GridSelMode.None, (int)DBConnection.None, (int)SaveMode.None);
			return l_res;
		}

		public Result OnClickPopupHighEstimationFormula()
		{
			Result l_res = Result.Success;
			l_res += this.CallChildApplet(m_FORMULAPOPUPMoniker, new EventDelegate(OnCloseFormulaPopup), m_USAGEESTIMATESETUPMoniker,m_HIGHESTIMATIONFORMULAEvent,"Estimation Formula Popup", (int)GridSelMode.None, (int)DBConnection.None, (int)SaveMode.None);
			return l_res;	
		}

		/// <summary>
		/// Expects the grid state of the picker at index 0 and the event name at index 1. An empty
		/// array, or a first element that is not a GridState, returns success without changes.
		/// </summary>
		public Result OnCloseFormulaPopup(params object [] p_objSelectedFormula)
		{
			Result l_res = Result.Success;
			if (p_objSelectedFormula != null)
			{
				if ((p_objSelectedFormula.Length > 0) && (p_objSelectedFormula[0] is GridState))
				{
					GridState l_iGridState = (GridState)p_objSelectedFormula[0];
					if (l_iGridState != null)
					{
						// With no selected key, nothing is written to the rule.
						if (l_iGridState.SelectedKey != null)
						{
							int l_iFormulaKey			= Converter.CastToInt(l_iGridState.SelectedKey);
							// The display name comes from the "gcDispName" cell of the first
							// selected row.
							string l_sFormulaDispName	= Converter.CastToString(l_iGridState.SelectedRows[0].Cells["gcDispName"].Value);

							l_res += SetsSelectedValues(l_iFormulaKey, l_sFormulaDispName, Converter.CastToString(p_objSelectedFormula[1]));							
						}
					}
					else 
						l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.SevFatal, "Null Grid State in OnCloseFormulaPopup().");
				}
			}
			else 
				l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.SevFatal, "Null Parameter object in OnRateCodeFormulaPopupClose().");	
			return l_res;
		}
		#endregion

		#region Private Methods
		
		/// <summary>
		/// Loads the rule or its group according to the stored mode, then fills the
		/// calculation-order drop-down. In create mode only the group is loaded, using the key set
		/// in InitView.
		/// </summary>
		private Result LoadUsageEstiomationRule()
		{
			Result l_res = Result.Success;

			IUsageEstimateRule l_iUsageEstimateRule = CompList.GetByID(m_USAGEESTIMATERULE) as IUsageEstimateRule;
			if (l_iUsageEstimateRule != null)
			{
				string l_sMode = Converter.CastToString(GetStateValue(m_MODE));
				if (l_sMode == m_CREATE)
				{
					l_res += l_iUsageEstimateRule.UsageEstimateRuleGroup.LoadByKey();
				}
				else if (l_sMode == m_MODIFY)
				{
					l_res += l_iUsageEstimateRule.LoadByKey();
					if (l_res.IsSuccess)
					{
						// The description box is enabled only for exception rules; otherwise it
						// keeps its default state.
						if (l_iUsageEstimateRule.IsException)
						{	
							l_res += this.Page.AddCommand(new CmdSetControlAttribute(m_EXCEPTIONDESCRIPTIONEditBox, "enabled", true));
						}
					}
					else 
						l_res += new Result(this, 0x1, ResultSeverity.SevFatal, "Unable to load UsageEstimateRule in LoadUsageEstiomationRule().");

				}
				// Runs even when the load failed, so the drop-down is always populated from
				// whatever the rule currently holds.
				l_res += PupulateCalculationOrder(l_iUsageEstimateRule.CalculationOrder, l_iUsageEstimateRule.UsageEstimateRuleGroup.UsageEstimateRuleGroupKey, l_sMode);
			}
			else 
				l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.SevFatal, "Null Component Estimation Rule in LoadUsageEstiomationRule().");

			return l_res;
		}

		/// <summary>
		/// Fills the drop-down with exactly one item and disables it, so the user can't choose an
		/// order. With any other mode it is left empty but still disabled.
		/// </summary>
		private Result PupulateCalculationOrder(int p_iCalculationOrder, int p_iGroupKey, string p_sMode)
		{
			Result							l_res = Result.Success;
			int								l_iCount	= Welririx.Core.Business.NullDefault.IntDefault;
			DropDownBox						l_dbCalOrder = this.FindControl(m_CALORDERDropDownBox) as DropDownBox;
			if (l_dbCalOrder != null)
			{
				if (p_sMode == m_CREATE)
				{
					l_res += CountCalcOrder(p_iCalculationOrder, p_iGroupKey, out l_iCount);
					// Create proposes the next slot: a count of 3 gives the single item "4" as
					// both text and value.
					l_dbCalOrder.Items.Add(new DropDownItem(Converter.CastToString(l_iCount +1), Converter.CastToString(l_iCount +1), NullDefault.StringDefault));				
				}
				else if (p_sMode == m_MODIFY)
				{
					// Modify shows only the rule's existing order.
					l_dbCalOrder.Items.Add(new DropDownItem(Converter.CastToString(p_iCalculationOrder), Converter.CastToString(p_iCalculationOrder), NullDefault.StringDefault));			
				}

				l_dbCalOrder.Enabled = false;
			}
			else 
			{
				l_res += new Result(this, ResultCodesApplet.NOTFOUNDControl,ResultSeverity.SevFatal, "Not fond control Calculation Order in PupulateCalculationOrder().");	
			}
			return l_res;
		}

		/// <summary>
		/// Asks a fresh rule collection for a count based on the group and the order. If the
		/// collection can't be created, p_iCount keeps the default integer value and a fatal result
		/// is returned.
		/// </summary>
		private Result CountCalcOrder(int p_iCalculationOrder, int p_iGroupKey, out int p_iCount)
		{
			Result							l_res = Result.Success;
			p_iCount					= Welririx.Core.Business.NullDefault.IntDefault;

			IUsageEstimateRuleCollection l_iUsageEstimateRuleCollection = NewComponent(m_ESTIMATERULESMoniker, this.CurrentUser) as IUsageEstimateRuleCollection;
			if (l_iUsageEstimateRuleCollection != null)
			{
				l_res += l_iUsageEstimateRuleCollection.CountEstimateRuleCalcOrder(p_iGroupKey, p_iCalculationOrder, ref p_iCount);
			}
			else 
				l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.SevFatal, "Null Component Estimate Rule collection in CountCalcOrder().");

			return l_res;
		}

		/// <summary>
		/// Loads a localized string by message ID. An empty control ID shows it in an OK message
		/// box; otherwise it becomes a validation message on the decorated control name. Both a
		/// lookup failure and a display failure add FAILEDOperation results.
		/// </summary>
		private Result DisplayMessage(string p_strMsgID, string p_strControlID)
		{
			Result		l_res = Result.Success;
			string		l_strMessage = Welririx.Core.Business.NullDefault.StringDefault;
			
			l_res += ServerApplication.Strings.LoadLocalString(ref l_strMessage, this, p_strMsgID);
			if (l_res.IsSuccess)
			{
				if (p_strControlID.Equals(Welririx.Core.Business.NullDefault.StringDefault))
				{
					l_res += OpenMessageBox(l_strMessage, CmdShowMessageBox.MessageBoxType.MBTOk);
				}
				else
				{
					l_res += this.Page.AddCommand(new CmdSetValidationMsg(GetDecoratedName(p_strControlID), l_strMessage));
				}
				if (!l_res.IsSuccess)
					l_res += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.SevFatal, "Display Message failed in DisplayMessage().");
			}
			else 
				l_res += new Result(this, ResultCodesApplet.FAILEDOperation, ResultSeverity.SevFatal, "Unable to read resource file in DisplayMessage().");

			return l_res;
		}

		/// <summary>
		/// Writes the handler key and display name into the formula slot that matches the event
		/// name. An unknown name leaves the rule unchanged and returns success.
		/// </summary>
		private Result SetsSelectedValues(int p_iHandlerKey, string p_sFormulaText, string p_sEventName)
		{
			Result l_res = Result.Success;
			IUsageEstimateRule l_iUsageEstimateRule = CompList.GetByID(m_USAGEESTIMATERULE) as IUsageEstimateRule;
			if (l_iUsageEstimateRule != null)
			{
				// The comparisons use the same constants passed to the picker, so the event name
				// echoed back must match one of them exactly.
				if (p_sEventName == m_ESTIMATIONFORMULAEvent)
				{
					l_iUsageEstimateRule.UsageEstimateFormula.HandlerKey			= p_iHandlerKey;
					l_iUsageEstimateRule.UsageEstimateFormula.HandlerDisplayName	= p_sFormulaText;
				}
				else if (p_sEventName == m_CONDITIONFORMULAEvent)
				{
					l_iUsageEstimateRule.ConditionFormula.HandlerKey				= p_iHandlerKey;
					l_iUsageEstimateRule.ConditionFormula.HandlerDisplayName		= p_sFormulaText;
				}
				else if (p_sEventName == m_HIGHESTIMATIONFORMULAEvent)
				{
					l_iUsageEstimateRule.HighUsageEstimateFormula.HandlerKey			= p_iHandlerKey;
					l_iUsageEstimateRule.HighUsageEstimateFormula.HandlerDisplayName	= p_sFormulaText;
				}
				else if (p_sEventName == m_HIGHCONDITIONFORMULAEvent)
				{
					l_iUsageEstimateRule.HighConditionFormula.HandlerKey				= p_iHandlerKey;
					l_iUsageEstimateRule.HighConditionFormula.HandlerDisplayName		= p_sFormulaText;
				}
			}
			else 
				l_res += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.SevFatal, "Null UsageEstimateRule component in CompList in SetsSelectedValues().");		

			return l_res;

		}

		#endregion
	}
}
