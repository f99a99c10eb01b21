/*
 * Drives the usage estimation setup tab end to end: the tree of rule groups and rules, the group
 * and rule popups, deletion prompts, grid edits and the setup page. Each test opens the tab on a
 * new database and builds groups and rules with the JobTest helpers. It then checks tree node IDs,
 * control states and records reloaded from the database. Node IDs join a prefix and record key to
 * the parent's ID: EG3_Root is group key 3 under Root, ER2_EG3_Root is rule key 2 in that group,
 * and DE3_EG3_Root is that group's default entry.
 */
using System.Linq;
using Welririx.MeterManagement.Water;
using Welririx.UI.Web.Controls;
using Xunit;

namespace UsageEstimation.Tests
{
    public class TreeJobTests : JobTest
    {
        [Fact]
        public void OpeningANewDatabaseCreatesTheDefaultGroupAndASetupOnce()
        {
            // Opening twice on the same database checks that the default group and the setup are
            // created only on the first open.
            Open();
            Open();
            UsageEstimationSetupCollection l_objSetups = new UsageEstimationSetupCollection();
            l_objSetups.Load();

            Assert.Equal(new[] { "EG2_Root Default" }, Children("Root"));
            // The root's menu must offer the setup command guarded by access id 9760.
            Assert.Contains(Node("Root").Menu, p_objCommand => p_objCommand.Handler == "OnClickModifySetup" && p_objCommand.ViewAccessId == 9760);
            Assert.Equal(1, l_objSetups.Count);
            // The setup points at the default group, which has key 2.
            Assert.Equal(2, l_objSetups[0].DefaultCycleRouteRuleGroup.UsageEstimateRuleGroupKey);
        }

        [Fact]
        public void WithoutTheTabsAccessRightNothingOpens()
        {
            // A user holding only these two rights gets no window at all.
            Open(9747, 9760);

            Assert.Empty(Server.Windows);
        }

        [Fact]
        public void ExpandingAGroupShowsChildGroupsThenRulesInOrderThenItsDefault()
        {
            Open();
            CreateGroup("Root", "G1");
            // B is created before A, so rule keys 2 and 3 follow creation order, and the expanded
            // list keeps that order rather than sorting by ID.
            CreateRule("EG3_Root", "B");
            CreateRule("EG3_Root", "A");
            CreateGroup("EG3_Root", "Sub");

            // Reopening rebuilds the tree from the database, so the expansion below reads stored
            // data rather than nodes added during creation.
            Open();
            Do("node EG3_Root expand");

            // Child group Sub comes first even though it was created last, then rules B and A,
            // then the group's default entry.
            Assert.Equal(new[] { "EG4_EG3_Root Sub", "ER2_EG3_Root B", "ER3_EG3_Root A", "DE3_EG3_Root Default" }, Children("EG3_Root"));
        }

        [Fact]
        public void ClickingANodeShowsItsPage()
        {
            Open();
            CreateGroup("Root", "G1");
            CreateRule("EG3_Root", "R1");

            // Each node kind loads its own page into uccDetailInfo: the root loads the setup page,
            // while groups and their default entry load the rule group page.
            Do("node Root click");
            Assert.Equal("WaterMeterUsageEstimateSetup.ascx", Control("uccDetailInfo").Value);
            Assert.Equal("Default", Text("ebDefaultCycleRoute"));
            Do("node EG3_Root click");
            Assert.Equal("G1", Text("ebRuleGroupID"));
            // The group page's grid lists the group's rules, and its only row carries key 2, the
            // first rule's key.
            Assert.Equal(2, ((Grid)Control("grdEstimationRule")).Rows.Single().Key);
            Do("node ER2_EG3_Root click");
            Assert.Equal("R1", Text("ebRuleID"));
            Do("node DE3_EG3_Root click");
            Assert.Equal("WaterMeterUsageEstimateRuleGroup.ascx", Control("uccDetailInfo").Value);
            // The default entry reuses the rule group page with the rules grid hidden.
            Assert.False(Control("grdEstimationRule").Visible);
        }
    }

    public class RuleGroupJobTests : JobTest
    {
        [Fact]
        public void CreatingGroupsUnderRootAndUnderAGroupAddsTheirNodes()
        {
            Open();
            CreateGroup("Root", "G1");
            // EG3_Root is the node of G1, the first group created, so Sub gets key 4 beneath it.
            CreateGroup("EG3_Root", "Sub");

            Assert.Contains("EG3_Root G1", Children("Root"));
            Assert.Contains("EG4_EG3_Root Sub", Children("EG3_Root"));
        }

        [Fact]
        public void AnEmptyOrDuplicateGroupIDIsRefused()
        {
            Open();
            CreateGroup("Root", "G1");

            // Saving without an ID is refused with a required-field message.
            Do("menu Root OnClickCreateGroup", "click OnClickSave");
            Assert.Equal("A value is required.", Control("ebRuleGroupID").ValidationMessage);
            Do("set ebRuleGroupID G1", "click OnClickSave");
            Assert.Equal("An estimation rule group with this ID already exists.", Control("ebRuleGroupID").ValidationMessage);
            // Both refusals keep the popup open, so the tab's window and the popup make two
            // windows.
            Assert.Equal(2, Server.Windows.Count);
        }

        [Fact]
        public void EditingAGroupStoresItAndRenamesItsNode()
        {
            int l_iFormula = AddFormula("WaterHighUsageEstimateCondition", "High read");
            Open();
            CreateGroup("Root", "G1");

            // Setting the box to the formula's display name is enough for its handler key to be
            // stored, as checked below.
            Do("menu EG3_Root OnClickEditGroup", "set ebRuleGroupID G2", "set ebDescription Second", "set ebHighConditionFormula High read", "click OnClickSave");
            UsageEstimateRuleGroup l_objGroup = new UsageEstimateRuleGroup { UsageEstimateRuleGroupKey = 3 };
            l_objGroup.LoadByKey();

            Assert.Contains("EG3_Root G2", Children("Root"));
            Assert.Equal("Second", l_objGroup.Description);
            Assert.Equal(l_iFormula, l_objGroup.HighConditionFormula.HandlerKey);
        }

        [Fact]
        public void EditingTheDefaultRuleRestrictsTheLayoutAndStoresItsFormulas()
        {
            int l_iFormula = AddFormula("WaterHighUsageEstimate", "Last high read");
            Open();
            CreateGroup("Root", "G1");
            CreateRule("EG3_Root", "R1");

            // Editing the default entry opens the group popup with the group ID hidden, the owning
            // group's ID shown in ebDefaultGroupID and the description disabled.
            Do("menu DE3_EG3_Root OnClickEditGroup");
            Assert.False(Control("ebRuleGroupID").Visible);
            Assert.Equal("G1", Text("ebDefaultGroupID"));
            Assert.False(Control("ebDescription").Enabled);
            Do("set ebHighEstimationFormula Last high read", "click OnClickSave");
            UsageEstimateRuleGroup l_objGroup = new UsageEstimateRuleGroup { UsageEstimateRuleGroupKey = 3 };
            l_objGroup.LoadByKey();

            // A successful save closes the popup and leaves only the tab's window.
            Assert.Single(Server.Windows);
            // The default's high formula is stored on the owning group, key 3, as
            // HighDefaultEstimateFormula.
            Assert.Equal(l_iFormula, l_objGroup.HighDefaultEstimateFormula.HandlerKey);
        }

        [Fact]
        public void DeletingAGroupAsksFirstThenRemovesIt()
        {
            Open();
            CreateGroup("Root", "G1");

            // The first action only asks, and nothing is deleted until the answer is given.
            Assert.Contains("Do you want to delete this estimation rule group?", Do("menu EG3_Root OnClickDeleteGroup"));
            Do("answer Yes");

            Assert.Equal(new[] { "EG2_Root Default" }, Children("Root"));
            // LoadByKey reports failure once the record is gone.
            Assert.False(new UsageEstimateRuleGroup { UsageEstimateRuleGroupKey = 3 }.LoadByKey().IsSuccess);
        }

        [Fact]
        public void AGroupInUseWithContentOrNotConfirmedStays()
        {
            Open();
            CreateGroup("Root", "Used");
            CreateGroup("Root", "Full");
            CreateRule("EG4_Root", "R1");
            // Picks Used (key 3) in ddbDefaultExchRuleGroup so that the setup uses it, with a
            // maximum of 2 so the save passes the greater-than-0 check; Full (key 4) already holds
            // a rule.
            Do("menu Root OnClickModifySetup", "set ddbDefaultExchRuleGroup Used", "set ebMaxConEstimation 2", "click OnSaveClick");

            Assert.Contains("the usage estimation setup uses it", Do("menu EG3_Root OnClickDeleteGroup", "answer Yes"));
            // Full holds rule R1, so its deletion is refused for having content.
            Assert.Contains("while it holds rule groups or rules", Do("menu EG4_Root OnClickDeleteGroup", "answer Yes"));
            CreateGroup("Root", "Kept");
            // Kept, key 5, stays because the answer is No.
            Do("menu EG5_Root OnClickDeleteGroup", "answer No");

            // Default, Used, Full and Kept all remain, making four nodes.
            Assert.Equal(4, Children("Root").Length);
        }
    }

    public class RuleJobTests : JobTest
    {
        /// <summary>
        /// Loads the rules of group key 3, the first group each test creates.
        /// </summary>
        private UsageEstimateRuleCollection Rules()
        {
            UsageEstimateRuleCollection l_objRules = new UsageEstimateRuleCollection();
            l_objRules.LoadChildRule(3);
            return l_objRules;
        }

        private string[] RuleOrders()
        {
            // Writing each rule as order and ID lets one assertion check both.
            return Rules().Cast<IUsageEstimateRule>().Select(p_objRule => p_objRule.CalculationOrder + " " + p_objRule.UsageEstimateRuleID).ToArray();
        }

        [Fact]
        public void ANewRuleIsOfferedTheNextOrderAndADuplicateIDIsRefused()
        {
            Open();
            CreateGroup("Root", "G1");
            CreateRule("EG3_Root", "R1");

            Do("menu EG3_Root OnClickCreateRule");
            // With one rule at order 1, the next order offered is 2.
            Assert.Equal("2", Control("ddbCalOrder").Value);
            Do("set ebRuleID R1", "click OnClickSave");
            Assert.Equal("An estimation rule with this ID already exists.", Control("ebRuleID").ValidationMessage);
            // The popup stays open after the refusal, so the ID can be corrected and saved again.
            Do("set ebRuleID R2", "click OnClickSave");

            Assert.Equal(new[] { "1 R1", "2 R2" }, RuleOrders());
        }

        [Fact]
        public void ARuleIsEditedFromTheTreeMenuAndFromTheGrid()
        {
            int l_iCondition = AddFormula("WaterHighUsageEstimateCondition", "High read");
            int l_iEstimate = AddFormula("WaterHighUsageEstimate", "Last high read");
            Open();
            CreateGroup("Root", "G1");
            CreateRule("EG3_Root", "R1");

            Do("menu ER2_EG3_Root OnClickEditRule", "set ebDescription from menu", "set ebHighConditionFormula High read",
                "set ebHighEstimationFormula Last high read", "click OnClickSave");
            IUsageEstimateRule l_objRule = Rules().Cast<IUsageEstimateRule>().Single();
            Assert.Equal("from menu", l_objRule.Description);
            Assert.Equal(new[] { l_iCondition, l_iEstimate }, new[] { l_objRule.HighConditionFormula.HandlerKey, l_objRule.HighUsageEstimateFormula.HandlerKey });
            // grid edit 2 opens the rule with key 2, R1, from the group page, and renaming it also
            // renames its tree node.
            Do("node EG3_Root click", "grid grdEstimationRule edit 2", "set ebRuleID R9", "click OnClickSave");
            Assert.Equal("R9", Rules().Cast<IUsageEstimateRule>().Single().UsageEstimateRuleID);
            Assert.Contains("ER2_EG3_Root R9", Children("EG3_Root"));
        }

        [Fact]
        public void DeletingRulesFromTheMenuOrTheGridMovesLaterRulesUp()
        {
            Open();
            CreateGroup("Root", "G1");
            foreach (string l_sRule in new[] { "R1", "R2", "R3", "R4" })
            {
                CreateRule("EG3_Root", l_sRule);
            }

            // Answering No keeps all four rules.
            Do("menu ER2_EG3_Root OnClickDeleteRule", "answer No");
            Assert.Equal(4, Rules().Count);
            Do("menu ER2_EG3_Root OnClickDeleteRule", "answer Yes");
            // Keys 2 to 5 belong to R1 to R4, so the menu removes R1 and the grid delete of key 4
            // removes R3; R2 and R4 then move up to orders 1 and 2.
            Do("node EG3_Root click", "grid grdEstimationRule delete 4");

            Assert.Equal(new[] { "1 R2", "2 R4" }, RuleOrders());
            // The node IDs keep the rule keys, 3 and 5, while the orders change.
            Assert.Equal(new[] { "ER3_EG3_Root R2", "ER5_EG3_Root R4", "DE3_EG3_Root Default" }, Children("EG3_Root"));
        }

        [Fact]
        public void RearrangingTheGridStoresTheNewOrders()
        {
            Open();
            CreateGroup("Root", "G1");
            CreateRule("EG3_Root", "R1");
            CreateRule("EG3_Root", "R2");
            CreateRule("EG3_Root", "R3");

            // Keys 4, 2 and 3 are R3, R1 and R2, so listing them in that order gives them orders
            // 1, 2 and 3.
            Do("node EG3_Root click", "grid grdEstimationRule order 4 2 3");

            Assert.Equal(new[] { "1 R3", "2 R1", "3 R2" }, RuleOrders());
            // The tree follows the new order, with R3 first.
            Assert.Equal("ER4_EG3_Root R3", Children("EG3_Root")[0]);
        }

        [Fact]
        public void TheExceptionDescriptionFollowsTheCheckBox()
        {
            Open();
            CreateGroup("Root", "G1");

            // Ticking the check box enables the exception description box.
            Do("menu EG3_Root OnClickCreateRule", "set ebRuleID R1", "click OnSelectCheckBox");
            Assert.True(Control("ebExceptionDescription").Enabled);
            // Unticking disables the box again after text was typed into it.
            Do("set ebExceptionDescription Holidays", "click OnSelectCheckBox");
            Assert.False(Control("ebExceptionDescription").Enabled);
            Do("click OnClickSave");

            // The typed text is not stored once the box is unticked, so the description saves as
            // an empty string.
            Assert.Equal("", Rules().Cast<IUsageEstimateRule>().Single().ExceptionDescription);
        }
    }

    public class SetupJobTests : JobTest
    {
        [Fact]
        public void EditingTheSetupListsTopLevelGroupsAndStoresTheChoice()
        {
            Open();
            CreateGroup("Root", "G1");
            CreateGroup("EG3_Root", "Sub");

            Do("menu Root OnClickModifySetup");
            DropDownBox l_objBox = (DropDownBox)Control("ddbDefaultSingleCycleRoute");
            // Only top-level groups are offered, so Sub under G1 is missing, and the selection
            // starts at the default group, key 2.
            Assert.Equal(new[] { "Default", "G1" }, l_objBox.Items.Select(p_objItem => p_objItem.Text));
            Assert.Equal("2", l_objBox.Value);
            // 0 is refused by the greater-than-0 rule.
            Do("set ebMaxConEstimation 0", "click OnSaveClick");
            Assert.Equal("The maximum of consecutive estimations must be greater than 0.", Control("ebMaxConEstimation").ValidationMessage);
            // Clicking Root afterwards reloads the setup page, which shows the stored choice by
            // name.
            Do("set ebMaxConEstimation 5", "set ddbDefaultSingleCycleRoute G1", "click OnSaveClick", "node Root click");

            Assert.Equal("G1", Text("ebDefaultSingleCycleRoute"));
            UsageEstimationSetup l_objSetup = new UsageEstimationSetup { UsageEstimationSetupKey = 1 };
            l_objSetup.LoadByKey();
            Assert.Equal(5, l_objSetup.MaximumConsecutiveEstimations);
            // The setup stores G1's key, 3, as its single-cycle default.
            Assert.Equal(3, l_objSetup.DefaultSingleCycleRuleGroup.UsageEstimateRuleGroupKey);
        }
    }
}
