/*
 * Checks that the formula pickers on the group and rule pages fill their boxes and that saving
 * stores the chosen formula's handler key. Each test registers formulas, opens the tab and drives
 * the picker through Do. It then reloads the saved record from the database and compares keys.
 */
using System.Linq;
using Welririx.MeterManagement.Water;
using Welririx.UI.Web.Controls;
using Xunit;

namespace UsageEstimation.Tests
{
    public class FormulaJobTests : JobTest
    {
        [Fact]
        public void PickingAGroupFormulaFillsItsBoxAndSavingStoresItsKey()
        {
            AddFormula("WaterUsageEstimateCondition", "Reads of last year exist");
            int l_iFormula = AddFormula("WaterUsageEstimateCondition", "Meter read twice");
            Open();

            // Do returns only what these three actions produced, so the header assertion concerns
            // this picker popup alone.
            string l_sShown = Do("menu Root OnClickCreateGroup", "set ebRuleGroupID G1", "click OnSelectConditionPopup");
            Assert.Contains("header \"Usage Estimate Setup\"", l_sShown);
            // Both condition formulas registered above are listed, giving two rows.
            Assert.Equal(2, ((Grid)Control("grdFormula")).Rows.Count);
            Do("grid grdFormula select " + l_iFormula, "click OnClickSelect");
            Assert.Equal("Meter read twice", Text("ebConditionFormula"));
            Do("click OnClickSave");
            // The first group created on a new database gets key 3, because key 2 belongs to the
            // default group made on open.
            UsageEstimateRuleGroup l_objGroup = new UsageEstimateRuleGroup { UsageEstimateRuleGroupKey = 3 };
            l_objGroup.LoadByKey();

            Assert.Equal(l_iFormula, l_objGroup.ConditionFormula.HandlerKey);
        }

        [Fact]
        public void PickingARuleFormulaStoresItsKeyAndACancelledPickerChangesNothing()
        {
            int l_iHigh = AddFormula("WaterHighUsageEstimate", "Highest usage of last year");
            AddFormula("WaterUsageEstimate", "Average daily usage");
            Open();
            CreateGroup("Root", "G1");

            Do("menu EG3_Root OnClickCreateRule", "set ebRuleID R1", "click OnClickPopupHighEstimationFormula");
            Do("grid grdFormula select " + l_iHigh, "click OnClickSelect");
            // Reopening the picker and cancelling must leave the earlier choice in place.
            Do("click OnClickPopupHighEstimationFormula", "cancel");
            Assert.Equal("Highest usage of last year", Text("ebHighEstimationFormula"));
            Do("click OnClickSave");
            UsageEstimateRuleCollection l_objRules = new UsageEstimateRuleCollection();
            l_objRules.LoadChildRule(3);
            IUsageEstimateRule l_objRule = l_objRules.Cast<IUsageEstimateRule>().Single();

            Assert.Equal(l_iHigh, l_objRule.HighUsageEstimateFormula.HandlerKey);
            // The normal estimate formula was never picked, so its handler key stays 0 even though
            // one was registered.
            Assert.Equal(0, l_objRule.UsageEstimateFormula.HandlerKey);
        }
    }
}
