using System;
using System.ComponentModel;
using System.Data.SqlClient;

using Welririx.Core;
using Welririx.Core.Business;
using Welririx.UI.Web;
using Welririx.UI.Web.ApplicationState;
using Welririx.UI.Web.Controls;

namespace Welririx.MeterManagement.Water
{
    #region Popup_page
    /// <summary>
    /// Summary description for WaterUsageEstimateSetupFormulaPopup.
    /// </summary>
    public class WaterUsageEstimateSetupFormulaPopup : Page
    {
        #region Popup_page_implementation

		/// <summary>
		/// Nothing is done on load; the page only sets its header title in InitializeComponent.
		/// </summary>
		protected void Page_Load(object sender, System.EventArgs e)
        {
        }

        protected override void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs before base.OnInit so the title and Load handler are in
			// place before the base page initialises.
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
            HeaderTitle = "Usage Estimate Setup";
            this.Load += new System.EventHandler(this.Page_Load);
		}

		#endregion Popup_page_implementation

    }
    #endregion
}
