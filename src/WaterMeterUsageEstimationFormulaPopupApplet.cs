/*
 * Lists the handlers ("formulas") of one event of a business object and returns the user's choice.
 * InitView stores the object's moniker and the event name as state values and opens a modal
 * window. SetDefaultValues registers an empty handler collection in CompList, and InitialLoad then
 * has LoadFormulas fill it. OnClickSelect closes the view with the grid's state and the stored
 * event name, and CleanUpStateSettings clears both state values. InitView must run before
 * InitialLoad: LoadFormulas reads the moniker from state and fails with NULLComponent if it is
 * missing.
 */
using System;

using Welririx.Core;
using Welririx.Core.Business;
using Welririx.Core.Data;
using Welririx.UI.Web;
using Welririx.UI.Web.Controls;

namespace Welririx.MeterManagement.Water
{
    /// <summary>
    /// Child applet behind the formula picker: lists the handlers (formulas) of one event of a
    /// business object and hands the chosen one back with the event's name.
    /// </summary>
    public class WaterMeterUsageEstimationFormulaPopupApplet : ChildVisualApplet
    {
        #region Private_Const_Declarations

        private const string m_WELRIRIXEVENTMoniker = "Welririx.Core.WelririxEvent";
        private const string m_FORMULASMoniker = "Welririx.Core.WelririxEventHandlerCollection";
        private const string m_PAGEUrl = "WaterUsageEstimateSetupFormulaPopup.aspx";
        private const int m_WIDTH = 500;
        private const int m_HEIGHT = 400;
        /// <summary>
        /// ID under which SetDefaultValues registers the handler collection and under which
        /// LoadFormulas looks it up again.
        /// </summary>
        private const string m_FORMULAS = "Formulas";
        /// <summary>
        /// ID of the grid control whose GridState OnClickSelect sends back to the caller.
        /// </summary>
        private const string m_FORMULAGrid = "grdFormula";
        /// <summary>
        /// State key for the moniker. InitView writes it, LoadFormulas reads it, and
        /// CleanUpStateSettings clears it.
        /// </summary>
        private const string m_MONIKER = "Moniker";
        /// <summary>
        /// State key for the event name. LoadFormulas uses it to find the event, and OnClickSelect
        /// passes it back to the caller.
        /// </summary>
        private const string m_EVENTNAME = "EventName";

        #endregion

        #region Public Struct Declarations

        /// <summary>
        /// NULLComponent marks a missing component, moniker or grid state. FAILEDLoad marks an
        /// event that loaded without error but was not found.
        /// </summary>
        public struct ResultCodesApplet
        {
            public const long NULLComponent = 0;
            public const long FAILEDLoad = 1;
        }

        #endregion

        #region ChildApplet_implementation

        protected override string PageUrl
        {
            get { return this.PagePath + "/" + m_PAGEUrl; }
        }

        protected override Result SetDefaultValues()
        {
            Result l_objResult = Result.Success;

            // The collection is created only after the base defaults succeed.
            l_objResult += base.SetDefaultValues();
            if (l_objResult.IsSuccess)
            {
                WelririxEventHandlerCollection l_objFormulas = base.NewComponent(m_FORMULASMoniker, base.CurrentUser) as WelririxEventHandlerCollection;
                // If NewComponent gives no collection, nothing is registered and no error is
                // raised here. LoadFormulas reports the gap later as NULLComponent.
                if (l_objFormulas != null)
                {
                    base.CompList.Add(l_objFormulas, m_FORMULAS);
                }
            }
            return l_objResult;
        }

        protected override void CleanUpStateSettings()
        {
            ClearStateValue(m_MONIKER);
            ClearStateValue(m_EVENTNAME);
            base.CleanUpStateSettings();
        }

        /// <summary>
        /// Opens the picker for the formulas of event p_sEventName of the business object that
        /// p_sMoniker names.
        /// </summary>
        public Result InitView(string p_sMoniker, string p_sEventName, string p_sTitle, int p_iSelectionMode, int p_iConnection, int p_iSaveMode)
        {
            Result l_objResult = Result.Success;

            // Both values are saved before the window opens, so LoadFormulas can read them during
            // InitialLoad.
            SaveStateValue(m_MONIKER, p_sMoniker);
            SaveStateValue(m_EVENTNAME, p_sEventName);
            l_objResult += OpenModalWindow(this.PageUrl, m_WIDTH, m_HEIGHT, p_sTitle);

            return l_objResult;
        }

        protected override Result InitialLoad()
        {
            Result l_objResult = Result.Success;

            l_objResult += base.InitialLoad();
            if (l_objResult.IsSuccess)
            {
                // Formulas load only when the base InitialLoad succeeded.
                l_objResult += LoadFormulas();
            }
            return l_objResult;
        }

        /// <summary>
        /// Closes the picker with the grid's state and the event's name; the caller reads the
        /// chosen formula from the selected row.
        /// </summary>
        public Result OnClickSelect()
        {
            Result l_objResult = Result.Success;

            GridState l_objGridState = GetControlValue(m_FORMULAGrid) as GridState;
            if (l_objGridState != null)
            {
                l_objResult += CloseModalView(true, l_objGridState, Converter.CastToString(GetStateValue(m_EVENTNAME)));
            }
            else
            {
                // Without a grid state the modal view stays open and only an error is returned.
                l_objResult += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "Null Grid State in OnClickSelect().");
            }
            return l_objResult;
        }

        #endregion

        #region Private_methods

        /// <summary>
        /// Loads the handlers of the event into the grid's collection.
        /// </summary>
        private Result LoadFormulas()
        {
            Result l_objResult = Result.Success;

            string l_sMoniker = Converter.CastToString(GetStateValue(m_MONIKER));
            IWelririxEvent l_objEvent = base.NewComponent(m_WELRIRIXEVENTMoniker, base.CurrentUser) as IWelririxEvent;
            WelririxEventHandlerCollection l_objFormulas = base.CompList.GetByID(m_FORMULAS) as WelririxEventHandlerCollection;

            // A null moniker, event component or collection stops the load with a NULLComponent
            // error.
            if (l_objEvent != null && l_objFormulas != null && l_sMoniker != null)
            {
                // The moniker is split into a product family and a business object name. Together
                // with the event name, these identify the event to load.
                l_objEvent.ProductFamilyName = Moniker.GetFamilyName(l_sMoniker);
                l_objEvent.BusinessObjectName = Moniker.GetCompName(l_sMoniker);
                l_objEvent.Name = Converter.CastToString(GetStateValue(m_EVENTNAME));
                l_objResult += l_objEvent.Load();

                // If the load succeeds but the event is not loaded, no event has that name, and
                // FAILEDLoad is reported. If the load fails, its own error is already in
                // l_objResult, and nothing is added.
                if (l_objResult.IsSuccess && l_objEvent.IsLoaded)
                {
                    DBOperativeCollection l_objFilters = new DBOperativeCollection();
                    // Only handlers whose event key equals the loaded event's key are loaded, so
                    // the collection holds this event's formulas alone.
                    l_objFilters.Add(new IDOperativeByCommonID("Core", "EventHandler.Event.EventKey", ComparisonOperator.Equal, l_objEvent.EventKey));
                    l_objResult += l_objFormulas.Load(l_objFilters);
                }
                else if (l_objResult.IsSuccess)
                {
                    l_objResult += new Result(this, ResultCodesApplet.FAILEDLoad, ResultSeverity.Error, "No event " + l_objEvent.Name + " in LoadFormulas().");
                }
            }
            else
            {
                l_objResult += new Result(this, ResultCodesApplet.NULLComponent, ResultSeverity.Error, "Null component event or formula list in LoadFormulas().");
            }
            return l_objResult;
        }

        #endregion
    }
}
