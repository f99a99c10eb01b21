/*
 * Lets a user holding the ModifyUsageEstimationSetup access right edit the water meter usage
 * estimation setup in a modal page: the maximum number of consecutive estimations and four default
 * estimate rule groups. SetDefaultValues creates the setup component and registers it in CompList
 * under one key, and every other method fetches it from there by that key. InitView can stamp a
 * setup key on the component and opens the modal window. InitialLoad loads the setup and fills
 * four drop-downs with the base rule groups, preselecting each current default. OnSaveClick copies
 * the page values back, adds or updates the setup depending on its key, and closes the window with
 * that key.
 */
using System;

using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.ServerApplication;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.MeterManagement.Water
{
    /// <summary>
    /// Problems are reported by adding Severe Result objects that carry a code from
    /// ResultCodesApplet, and callers check IsSuccess before moving on to the next step.
    /// </summary>
    public class WaterMeterUsageEstimationSetupApplet: ChildVisualApplet
    {
        #region Private_Const_Declarations

        /// <summary>
        /// Moniker passed to NewComponent to create the setup component; the created object is then
        /// cast to IUsageEstimationSetup.
        /// </summary>
        private const string m_USAGEESTIMATIONSETUPMoniker = "Welririx.MeterManagement.Water.UsageEstimationSetup";
        /// <summary>
        /// Moniker for the rule group collection that LoadBaseGroups creates to get the entries for
        /// the drop-downs.
        /// </summary>
        private const string m_ESTIMATERULEGROUPSMoniker = "Welririx.MeterManagement.Water.UsageEstimateRuleGroupCollection";
        /// <summary>
        /// Relative page name; PageUrl joins it to PagePath.
        /// </summary>
        private const string m_PAGEUrl = "WaterMeterUsageEstimateSetupPage.aspx";
        private const string m_TITLE = "Modify Usage Estimate Setup";
        /// <summary>
        /// Width and height are passed with the title to OpenModalWindow in InitView.
        /// </summary>
        private const int m_WIDTH = 434;
        private const int m_HEIGHT = 315;

        #endregion

        #region Private Const Decelerations
         
        /// <summary>
        /// Key under which the setup component is stored in CompList; SetDefaultValues, InitView,
        /// InitialLoad and OnSaveClick all look the component up by this same key.
        /// </summary>
        private const string m_ESTIMATESETUP = "UsageEstimationSetup";
        /// <summary>
        /// Control IDs for the four rule group drop-downs and the edit box. BindValuesForSetup
        /// finds the controls by these IDs, and OnSaveClick reads their values with them.
        /// </summary>
        private const string m_DEFAULTCYCLEROUTEDropDownBox = "ddbDefaultCycleRoute";
        private const string m_DEFAULTSINGLECYCLEROUTEDropDownBox = "ddbDefaultSingleCycleRoute";
        private const string m_DEFAULTNONCYCLEREADGROUPDropDownBox = "ddbDefaultNonCycleReadGroup";
        private const string m_DEFAULTEXCHRULEGROUPDropDownBox = "ddbDefaultExchRuleGroup";
        private const string m_MAXCONESTIMATIONEditBox = "ebMaxConEstimation";
        private const string m_DEFAULT = "Default";

        #endregion

        #region Public Struct Declarations
		
        /// <summary>
        /// Result codes used by this applet: 0 when a component is null, 1 when a page control is
        /// not found, and 2 when showing a message fails.
        /// </summary>
        public struct ResultCodesApplet
        {
            public const long NULLComponent = 0;
            public const long NOTFOUNDControl = 1;
            public const long FAILEDOperation = 2;
        }

        #endregion

        #region ChildApplet_implementation

        protected override string PageUrl
        {
            get
            {
                // For example, a PagePath of "/Water" gives
                // "/Water/WaterMeterUsageEstimateSetupPage.aspx".
                return this.PagePath + "/" + m_PAGEUrl;
            }
        }

        protected override Result SetDefaultValues()
        {
            Result l_objSetResult = Result.Success;

            // The setup component is only created when the base defaults succeed.
            l_objSetResult += base.SetDefaultValues();

            if (l_objSetResult.IsSuccess)
            {
                IUsageEstimationSetup l_objUsageEstimationSetup  = base.NewComponent(m_USAGEESTIMATIONSETUPMoniker, base.CurrentUser) as IUsageEstimationSetup;
                // When NewComponent returns null or an object of another type, nothing is
                // registered. Later GetByID lookups then return null, and LoadUsageEstimationSetup
                // reports NULLComponent.
                if (l_objUsageEstimationSetup != null)
                {
                    base.CompList.Add(l_objUsageEstimationSetup, m_ESTIMATESETUP);
                }
             }

            return (l_objSetResult);
        }

        protected override void CleanUpStateSettings()
        {
            base.CleanUpStateSettings();
        }

        public Result InitView(int p_iUsageEstimateSetupKey)
        {
            Result l_sResult = Result.Success;

            // Without the access right, nothing is opened and Success is still returned.
            if (CurrentUser.HasAccess((int)MeterManagementWaterFunctionAccess.ModifyUsageEstimationSetup))
            {
                IUsageEstimationSetup l_objUsageEstimationSetup = base.CompList.GetByID(m_ESTIMATESETUP) as IUsageEstimationSetup;

                // The key is only set when the caller passes a real key. When the argument equals
                // NullDefault.IntDefault, the component keeps its current key. LoadByKey takes no
                // arguments, so the key stored here is what the later load works from.
                if(p_iUsageEstimateSetupKey != NullDefault.IntDefault)
                {
                    l_objUsageEstimationSetup.UsageEstimationSetupKey = p_iUsageEstimateSetupKey;
                }
                if (l_sResult.IsSuccess)
                {
                    l_sResult += OpenModalWindow(this.PageUrl, WaterMeterUsageEstimationSetupApplet.m_WIDTH, WaterMeterUsageEstimationSetupApplet.m_HEIGHT, WaterMeterUsageEstimationSetupApplet.m_TITLE);
                }
            }
            return (l_sResult);
        }

        protected override Result InitialLoad()
        {
            Result l_sResult = Result.Success;

            // Order matters here. The setup has to be loaded before LoadBaseGroups, because
            // BindValuesForSetup compares each group key against the setup's current default rule
            // groups to decide which item to select.
            l_sResult += base.InitialLoad();
            
            if(l_sResult.IsSuccess)
            {
                l_sResult += base.SetViewTabTitle(m_TITLE);
            }

            if(l_sResult.IsSuccess)
            {
                l_sResult += LoadUsageEstimationSetup();
                if(l_sResult.IsSuccess)
                {
                    l_sResult += LoadBaseGroups();
                }
            }
            
            return (l_sResult);
        }
        /// <summary>
        /// Save the value into UsageEstimationSetup and close the popup window.
        /// </summary>
        /// <returns></returns>
        public Result OnSaveClick()
        {
            Result l_srResult = Result.Success;

            // When validation fails, nothing is saved and Success is returned; the page shows the
            // validation messages.
            if(ValidatePageControls())
            {
                IUsageEstimationSetup l_objUsageEstimationSetup = base.CompList.GetByID(m_ESTIMATESETUP) as IUsageEstimationSetup;
				
                if (l_objUsageEstimationSetup != null)
                {
                    // Maximum Consecutive Estimation is mandatory
                    if (l_objUsageEstimationSetup.MaximumConsecutiveEstimations > NullDefault.IntDefault)
                    {
                        l_objUsageEstimationSetup.MaximumConsecutiveEstimations = Converter.CastToInt(base.GetControlValueContaining(m_MAXCONESTIMATIONEditBox));
                        // Each drop-down's selected value is the group key as a string, set in
                        // BindValuesForSetup, and it is cast back to int here.
                        l_objUsageEstimationSetup.DefaultCycleRouteRuleGroup.UsageEstimateRuleGroupKey = Converter.CastToInt(GetControlValueContaining(m_DEFAULTCYCLEROUTEDropDownBox));
                        l_objUsageEstimationSetup.DefaultSingleCycleRuleGroup.UsageEstimateRuleGroupKey = Converter.CastToInt(GetControlValueContaining(m_DEFAULTSINGLECYCLEROUTEDropDownBox));
                        l_objUsageEstimationSetup.DefaultSingleNonCycleRuleGroup.UsageEstimateRuleGroupKey = Converter.CastToInt(GetControlValueContaining(m_DEFAULTNONCYCLEREADGROUPDropDownBox));
                        l_objUsageEstimationSetup.DefaultExchangeRemoveRuleGroup.UsageEstimateRuleGroupKey = Converter.CastToInt(GetControlValueContaining(m_DEFAULTEXCHRULEGROUPDropDownBox));
                        
                        // A key of zero or less means the setup has no stored record yet. For
                        // example, key 0 leads to AddUsageEstimationSetup, while key 17 leads to
                        // UpdateUsageEstimationSetup.
                        if (l_objUsageEstimationSetup.UsageEstimationSetupKey <= 0)
                        {
                            l_srResult += l_objUsageEstimationSetup.AddUsageEstimationSetup();
                        }
                        else
                        {
                            l_srResult += l_objUsageEstimationSetup.UpdateUsageEstimationSetup();
                        }
                        if (l_srResult.IsSuccess)
                        {
                            // The window closes only after a successful save. It passes the
                            // component's current key back to the opener.
                            l_srResult += CloseModalView(true, l_objUsageEstimationSetup.UsageEstimationSetupKey);
                        }
                    }
                    else
                    {
                        l_srResult += DisplayMessage("InvalidConsecutiveEstimation", m_MAXCONESTIMATIONEditBox);
                    }
                }
                else
                {
                    // Reached when the component was never registered in CompList, as when
                    // SetDefaultValues did not add it.
                    l_srResult += new Result(this, ResultCodesApplet.NULLComponent, 
                        ResultSeverity.Severe, 
                        "Null component Usage Estimation Setup in OnSaveClick().");
                }
            }
            return (l_srResult);
        }



        /// <summary>
        /// Load the Usage Estimate Setup for user for viewing and editing.
        /// </summary>
        private Result LoadUsageEstimationSetup()
        {
            Result l_sResult = Result.Success;

            IUsageEstimationSetup l_objUsageEstimationSetup = base.CompList.GetByID(m_ESTIMATESETUP) as IUsageEstimationSetup;

            if(l_objUsageEstimationSetup != null)
            {
                // LoadByKey uses the key already stored on the component, either the one set by
                // InitView or the one it had before.
                l_sResult += l_objUsageEstimationSetup.LoadByKey();
            }
            else
            {
                l_sResult += new Result(this, ResultCodesApplet.NULLComponent, 
                    ResultSeverity.Severe, 
                    "Null component Usage Estimation Setup in LoadUsageEstimationSetup().");
            }
            return (l_sResult);
        }


        /// <summary>
        /// Load the values to DropDownBox
        /// </summary>
        /// <param name="p_sEstimateGroupID"></param>
        /// <param name="p_iEstimateGroupKey"></param>
        /// <param name="p_objUsageEstimationSetup"></param>
        /// <returns></returns>
        private Result BindValuesForSetup(string p_sEstimateGroupID,
                                          int p_iEstimateGroupKey,
                                          IUsageEstimationSetup p_objUsageEstimationSetup)
        {
            Result l_sResult = Result.Success;


            // Called once for each rule group. It appends that group as an item to each of the
            // four drop-downs, in a fixed order. The item text is the group ID, and the item value
            // is the key converted to a string.
            DropDownBox l_ddbDefaultCycleRoute = base.FindControl(m_DEFAULTCYCLEROUTEDropDownBox) as DropDownBox;

            if(l_ddbDefaultCycleRoute != null)
            {
                l_ddbDefaultCycleRoute.Items.Add(new DropDownItem(p_sEstimateGroupID, Converter.CastToString(p_iEstimateGroupKey), NullDefault.StringDefault));

                // The new item is selected when its key matches the setup's current default for
                // this drop-down. With several matching items, the last one bound stays selected.
                if(p_objUsageEstimationSetup.DefaultCycleRouteRuleGroup.UsageEstimateRuleGroupKey == p_iEstimateGroupKey)
                {
                    l_ddbDefaultCycleRoute.SelectedValue = Converter.CastToString(p_iEstimateGroupKey);
                }
            }
            else
            {
                l_sResult += new Result(this, ResultCodesApplet.NOTFOUNDControl, 
                    ResultSeverity.Severe, 
                    "Not found control Default Cycle Route in PupulateValuesInDropDown().");
            }

            // Each later drop-down is only filled while the result so far is a success, so a
            // missing control stops this call from filling the drop-downs after it.
            if(l_sResult.IsSuccess)
            {
                DropDownBox l_ddbDefaultSingleCycleRoute = base.FindControl(m_DEFAULTSINGLECYCLEROUTEDropDownBox) as DropDownBox;

                if(l_ddbDefaultSingleCycleRoute != null)
                {
                    l_ddbDefaultSingleCycleRoute.Items.Add(new DropDownItem(p_sEstimateGroupID, Converter.CastToString(p_iEstimateGroupKey), NullDefault.StringDefault));

                    if(p_objUsageEstimationSetup.DefaultSingleCycleRuleGroup.UsageEstimateRuleGroupKey == p_iEstimateGroupKey)
                    {
                        l_ddbDefaultSingleCycleRoute.SelectedValue = Converter.CastToString(p_iEstimateGroupKey);
                    }
                }
                else
                {
                    l_sResult += new Result(this, ResultCodesApplet.NOTFOUNDControl, 
                        ResultSeverity.Severe, 
                        "Not found control Default Single Cycle Route in PupulateValuesInDropDown().");
                }
            }

            // Non-cycle read group
            if(l_sResult.IsSuccess)
            {
                DropDownBox l_ddbDefaultNonCycleReadGroup = base.FindControl(m_DEFAULTNONCYCLEREADGROUPDropDownBox) as DropDownBox;

                if(l_ddbDefaultNonCycleReadGroup != null)
                {
                    l_ddbDefaultNonCycleReadGroup.Items.Add(new DropDownItem(p_sEstimateGroupID, Converter.CastToString(p_iEstimateGroupKey), NullDefault.StringDefault));

                    if(p_objUsageEstimationSetup.DefaultSingleNonCycleRuleGroup.UsageEstimateRuleGroupKey == p_iEstimateGroupKey)
                    {
                        l_ddbDefaultNonCycleReadGroup.SelectedValue = Converter.CastToString(p_iEstimateGroupKey);
                    }
                }
                else
                {
                    l_sResult += new Result(this, ResultCodesApplet.NOTFOUNDControl, 
                        ResultSeverity.Severe, 
                        "Not found control Default Non CycleRead Group Route in PupulateValuesInDropDown().");
                }
            }

            if(l_sResult.IsSuccess)
            {
                // Exchange remove rule group
                DropDownBox l_ddbDefaultExchRuleGroup = base.FindControl(m_DEFAULTEXCHRULEGROUPDropDownBox) as DropDownBox;

                if(l_ddbDefaultExchRuleGroup != null)
                {
                    l_ddbDefaultExchRuleGroup.Items.Add(new DropDownItem(p_sEstimateGroupID, Converter.CastToString(p_iEstimateGroupKey), NullDefault.StringDefault));

                    if(p_objUsageEstimationSetup.DefaultExchangeRemoveRuleGroup.UsageEstimateRuleGroupKey == p_iEstimateGroupKey)
                    {
                        l_ddbDefaultExchRuleGroup.SelectedValue = Converter.CastToString(p_iEstimateGroupKey);
                    }
                }
                else
                {
                    l_sResult += new Result(this, ResultCodesApplet.NOTFOUNDControl, 
                        ResultSeverity.Severe, 
                        "Not found control Default Default Exchange Rule Group in PupulateValuesInDropDown().");
                }
            }

            return (l_sResult);
        }

        /// <summary>
        /// Helper function for dispalying the error of a control
        /// </summary>
        /// <param name="p_strMsgID"> message id which contains the message</param>
        /// <param name="p_strControlID"> the control on which the errors occur. if is emty, does not set control id</param>
        /// <returns>Result object</returns>
        private Result DisplayMessage(string p_strMsgID, string p_strControlID)
        {
            Result l_srResult = Result.Success;
            string l_sMessage = NullDefault.StringDefault;

            l_srResult += Strings.LoadLocalString(ref l_sMessage, this, p_strMsgID);

            if (l_srResult.IsSuccess)
            {
                // A control ID equal to NullDefault.StringDefault shows the text in an error
                // message box. Any other ID sends a CmdSetValidationMsg for the decorated name of
                // that control, so the message appears next to it.
                if (p_strControlID.Equals(NullDefault.StringDefault))
                {
                    l_srResult += this.OpenMessageBox(l_sMessage, CmdShowMessageBox.MessageBoxType.Error);
                }
                else
                {
                    l_srResult += Page.AddCommand(new CmdSetValidationMsg(this.GetDecoratedName(p_strControlID), l_sMessage));
                }

                // Covers a failure of either display path by adding a Severe FAILEDOperation
                // result.
                if (false == l_srResult.IsSuccess)
                {
                    l_srResult += new Result(this, ResultCodesApplet.FAILEDOperation,
					    ResultSeverity.Severe,
					    "Display Message failed in DisplayMessage().");
                }
            }
            else
            {
                // Reached when the localized text for the message ID cannot be loaded; then
                // nothing is shown.
                l_srResult += new Result(this, ResultCodesApplet.FAILEDOperation,
					ResultSeverity.Severe,
					"Unable to read resource file in DisplayMessage().");
            }

            return l_srResult;
        }


        /// <summary>
        /// Populate all the base groups for dropdowns
        /// </summary>
        /// <returns></returns>
        private Result LoadBaseGroups()
        {
            Result l_sResult = Result.Success;

            // The setup component is only needed here to pass to BindValuesForSetup, which uses
            // its current defaults to choose the selection.
            IUsageEstimationSetup l_ObjUsageEstimationSetup = base.CompList.GetByID(m_ESTIMATESETUP) as IUsageEstimationSetup;
            
            if(l_ObjUsageEstimationSetup != null)
            {

                IUsageEstimateRuleGroupCollection l_UsageEstRuleGrpColl = base.NewComponent(m_ESTIMATERULEGROUPSMoniker, CurrentUser) as IUsageEstimateRuleGroupCollection;

                if(l_UsageEstRuleGrpColl != null)
                {
                    // The drop-downs are only filled after LoadBaseGroupItems succeeds.
                    l_sResult += l_UsageEstRuleGrpColl.LoadBaseGroupItems();

                    if(l_sResult.IsSuccess)
                    {
                        // The result of each group is added to the total, and the loop does not
                        // stop at a failure. As a result, every group in the collection is passed
                        // to BindValuesForSetup.
                        foreach (IUsageEstimateRuleGroup l_objUsageEstimateRuleGroup in l_UsageEstRuleGrpColl)
                        {
                            l_sResult += BindValuesForSetup(l_objUsageEstimateRuleGroup.UsageEstimateRuleGroupID, l_objUsageEstimateRuleGroup.UsageEstimateRuleGroupKey, l_ObjUsageEstimationSetup);
                        }
                    }
                }
                else
                {
                    l_sResult += new Result(this, ResultCodesApplet.NULLComponent, 
                        ResultSeverity.Severe, 
                        "Null component estimation rule group collection object in LoadValuesToDropDownControl().");
                }
            }
            else
            {
                l_sResult += new Result(this, ResultCodesApplet.NULLComponent, 
                    ResultSeverity.Severe, 
                    "Null component Usage estimation Setup in LoadValuesToDropDownControl().");
            }
            return (l_sResult);
        }


        #endregion

    }
}
