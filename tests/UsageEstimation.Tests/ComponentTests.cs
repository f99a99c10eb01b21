/*
 * xUnit tests for the water usage-estimation rule groups, rules and setups. Each test class
 * inherits TestDatabase, adds rows through the components' Add methods, then reads them back
 * through load, count and validation calls and checks keys, IDs and order. The asserted numbers
 * expect a database that already holds a group with key 1, under which groups added with parent 0
 * are stored, and in which new group and rule keys begin at 2. Validation calls report through ref
 * counters, which the tests preset to -1 so that a value left unwritten fails the assertions.
 */
using System.Linq;
using Welririx.MeterManagement.Water;
using Xunit;

namespace UsageEstimation.Tests
{
    public class RuleGroupTests : TestDatabase
    {
        /// <summary>
        /// Adds a group with the given ID under the given parent key, 0 asking for no parent, and
        /// fails the test at once if the add fails, so later asserts never run against a missing
        /// row.
        /// </summary>
        private static UsageEstimateRuleGroup AddGroup(string p_sID, int p_iParentKey)
        {
            UsageEstimateRuleGroup l_objGroup = new UsageEstimateRuleGroup { UsageEstimateRuleGroupID = p_sID };
            l_objGroup.ParentGroup.UsageEstimateRuleGroupKey = p_iParentKey;
            Assert.True(l_objGroup.AddUsageEstimateRuleGroup().IsSuccess);
            return l_objGroup;
        }

        [Fact]
        public void NewGroupTakesKeyAfterRootAndWithoutParentIsStoredUnderRoot()
        {
            UsageEstimateRuleGroup l_objGroup = AddGroup("G1", 0);
            // A fresh object carrying only the key, so LoadByKey must take the parent from the
            // stored row rather than from the object that was added.
            UsageEstimateRuleGroup l_objLoaded = new UsageEstimateRuleGroup { UsageEstimateRuleGroupKey = l_objGroup.UsageEstimateRuleGroupKey };

            Assert.Equal(2, l_objGroup.UsageEstimateRuleGroupKey);
            Assert.True(l_objLoaded.LoadByKey().IsSuccess);
            Assert.Equal(1, l_objLoaded.ParentGroup.UsageEstimateRuleGroupKey);
            // This test adds only key 2, so key 99 has no row and loading it is expected to fail
            // rather than succeed with empty fields.
            Assert.False(new UsageEstimateRuleGroup { UsageEstimateRuleGroupKey = 99 }.LoadByKey().IsSuccess);
        }

        [Fact]
        public void LoadByUnknownIDLeavesKeyZero()
        {
            UsageEstimateRuleGroup l_objGroup = AddGroup("G1", 0);
            l_objGroup.UsageEstimateRuleGroupID = "Nothing";

            // Load looks the group up by its ID; with no matching row it still succeeds but resets
            // the key from 2 to 0, so callers tell "not found" by the key, not by the result.
            Assert.True(l_objGroup.Load().IsSuccess);
            Assert.Equal(0, l_objGroup.UsageEstimateRuleGroupKey);
        }

        [Fact]
        public void CollectionLoadsChildrenAndTopLevelGroupsOnly()
        {
            UsageEstimateRuleGroup l_objTop = AddGroup("Top", 0);
            AddGroup("Child", l_objTop.UsageEstimateRuleGroupKey);
            UsageEstimateRuleGroupCollection l_objGroups = new UsageEstimateRuleGroupCollection { ParentGroup = l_objTop.UsageEstimateRuleGroupKey };

            Assert.True(l_objGroups.Load().IsSuccess);
            Assert.Equal(new[] { "Child" }, l_objGroups.Cast<IUsageEstimateRuleGroup>().Select(p_objGroup => p_objGroup.UsageEstimateRuleGroupID));
            // On the same collection, LoadBaseGroupItems replaces the Child list rather than
            // extending it, and gives the groups directly under root key 1: Top, but neither Child
            // nor the root itself.
            Assert.True(l_objGroups.LoadBaseGroupItems().IsSuccess);
            Assert.Equal(new[] { "Top" }, l_objGroups.Cast<IUsageEstimateRuleGroup>().Select(p_objGroup => p_objGroup.UsageEstimateRuleGroupID));
        }

        [Fact]
        public void GroupIDCheckLeavesOutTheOwnKey()
        {
            UsageEstimateRuleGroup l_objGroup = AddGroup("G1", 0);
            int l_iOwn = -1, l_iOther = -1;

            // The count is of other groups holding the ID: G1's own key 2 gives 0, while key 1,
            // which does not own G1, counts G1 and gives 1.
            new UsageEstimateRuleGroupCollection().ValidateRuleGroupEstimationID(l_objGroup.UsageEstimateRuleGroupKey, "G1", ref l_iOwn);
            new UsageEstimateRuleGroupCollection().ValidateRuleGroupEstimationID(1, "G1", ref l_iOther);

            Assert.Equal(0, l_iOwn);
            Assert.Equal(1, l_iOther);
        }
    }

    public class RuleTests : TestDatabase
    {
        /// <summary>
        /// Adds a rule with the given ID and calculation order to the group with the given key, and
        /// fails the test at once if the add fails.
        /// </summary>
        private static UsageEstimateRule AddRule(string p_sID, int p_iGroupKey, int p_iOrder)
        {
            UsageEstimateRule l_objRule = new UsageEstimateRule { UsageEstimateRuleID = p_sID, CalculationOrder = p_iOrder };
            l_objRule.UsageEstimateRuleGroup.UsageEstimateRuleGroupKey = p_iGroupKey;
            Assert.True(l_objRule.AddUsageEstimateRule().IsSuccess);
            return l_objRule;
        }

        [Fact]
        public void RuleKeysStartAtTwoAndRuleIDCheckLeavesOutTheOwnKey()
        {
            UsageEstimateRule l_objRule = AddRule("R1", 1, 1);
            int l_iOwn = -1, l_iNew = -1;

            // Unlike the group check, the ID comes first and the key second. With the rule's own
            // key 2 the count is 0; with key 0, the key a rule has before it is added, R1 counts
            // once.
            new UsageEstimateRuleCollection().ValidateUniqueEstimateRule("R1", l_objRule.UsageEstimateRuleKey, ref l_iOwn);
            new UsageEstimateRuleCollection().ValidateUniqueEstimateRule("R1", 0, ref l_iNew);

            Assert.Equal(2, l_objRule.UsageEstimateRuleKey);
            Assert.Equal(0, l_iOwn);
            Assert.Equal(1, l_iNew);
        }

        [Fact]
        public void CalculationOrderCountAndRulesAfterAnOrder()
        {
            // The rules are added out of calculation order, and Other goes to group 5, so the
            // asserts below show both the sorting and the group filter.
            AddRule("R3", 1, 3);
            AddRule("R1", 1, 1);
            AddRule("R2", 1, 2);
            AddRule("Other", 5, 1);
            int l_iCount = 0;
            UsageEstimateRuleCollection l_objRules = new UsageEstimateRuleCollection();

            new UsageEstimateRuleCollection().CountEstimateRuleCalcOrder(1, 4, ref l_iCount);
            Assert.True(l_objRules.NextCalculationOrders(1, 1).IsSuccess);

            // For group 1 and order 4 the count is 3, which covers R1 to R3; Other, in group 5, is
            // not counted.
            Assert.Equal(3, l_iCount);
            // NextCalculationOrders(1, 1) gives the group-1 rules whose order is above 1, sorted
            // by order: R2, then R3.
            Assert.Equal(new[] { "R2", "R3" }, l_objRules.Cast<IUsageEstimateRule>().Select(p_objRule => p_objRule.UsageEstimateRuleID));
            // LoadChildRule replaces that list with all three group-1 rules, sorted 1, 2, 3,
            // although they were added 3, 1, 2.
            Assert.True(l_objRules.LoadChildRule(1).IsSuccess);
            Assert.Equal(new[] { 1, 2, 3 }, l_objRules.Cast<IUsageEstimateRule>().Select(p_objRule => p_objRule.CalculationOrder));
        }

        [Fact]
        public void FormulasAreKeptByKeyAndLoadWithTheirNames()
        {
            // AddFormula, inherited from TestDatabase, stores a formula handler and returns its
            // key; only that key is set on the rule.
            int l_iFormula = AddFormula("WaterUsageEstimate", "Average of last year");
            UsageEstimateRule l_objRule = new UsageEstimateRule { UsageEstimateRuleID = "R1", CalculationOrder = 1 };
            l_objRule.UsageEstimateRuleGroup.UsageEstimateRuleGroupKey = 1;
            l_objRule.UsageEstimateFormula.HandlerKey = l_iFormula;
            l_objRule.AddUsageEstimateRule();
            UsageEstimateRule l_objLoaded = new UsageEstimateRule { UsageEstimateRuleKey = l_objRule.UsageEstimateRuleKey };

            Assert.True(l_objLoaded.LoadByKey().IsSuccess);
            Assert.Equal(l_iFormula, l_objLoaded.UsageEstimateFormula.HandlerKey);
            Assert.Equal("Average of last year", l_objLoaded.UsageEstimateFormula.HandlerDisplayName);
            // A formula the rule never set loads with an empty display name rather than null.
            Assert.Equal("", l_objLoaded.ConditionFormula.HandlerDisplayName);
        }

        [Fact]
        public void CopyWithoutKeysKeepsTheRestOfTheRules()
        {
            AddRule("R1", 1, 1);
            UsageEstimateRuleCollection l_objRules = new UsageEstimateRuleCollection();
            UsageEstimateRuleCollection l_objCopy = new UsageEstimateRuleCollection();
            l_objRules.LoadChildRule(1);

            // With false as the second argument, the copy resets each key to 0 and keeps the ID.
            Assert.True(l_objCopy.CopyFrom(l_objRules, false).IsSuccess);
            IUsageEstimateRule l_objRule = l_objCopy.Cast<IUsageEstimateRule>().Single();
            Assert.Equal(0, l_objRule.UsageEstimateRuleKey);
            Assert.Equal("R1", l_objRule.UsageEstimateRuleID);
            // A null source gives a failed result rather than an exception.
            Assert.False(l_objCopy.CopyFrom(null).IsSuccess);
        }
    }

    public class SetupTests : TestDatabase
    {
        [Fact]
        public void SetupLoadsItsGroupsIDsAndEachSlotCountsAsUse()
        {
            UsageEstimateRuleGroup l_objGroup = new UsageEstimateRuleGroup { UsageEstimateRuleGroupID = "Default" };
            l_objGroup.AddUsageEstimateRuleGroup();
            int l_iKey = l_objGroup.UsageEstimateRuleGroupKey;
            // Each pass adds one setup in which only the slot at that index, among the four
            // defaults, holds the new group, so each slot kind is covered once and the group ends
            // up in four setups.
            foreach (int l_iSlot in new[] { 0, 1, 2, 3 })
            {
                UsageEstimationSetup l_objSetup = new UsageEstimationSetup { MaximumConsecutiveEstimations = 3 };
                new[] { l_objSetup.DefaultCycleRouteRuleGroup, l_objSetup.DefaultSingleCycleRuleGroup, l_objSetup.DefaultSingleNonCycleRuleGroup,
                    l_objSetup.DefaultExchangeRemoveRuleGroup }[l_iSlot].UsageEstimateRuleGroupKey = l_iKey;
                Assert.True(l_objSetup.AddUsageEstimationSetup().IsSuccess);
            }
            int l_iUses = 0, l_iRootUses = -1;
            // Key 4 is the fourth setup added, the one for slot 3
            // (DefaultExchangeRemoveRuleGroup), so setup keys are expected to start at 1, unlike
            // group and rule keys.
            UsageEstimationSetup l_objLoaded = new UsageEstimationSetup { UsageEstimationSetupKey = 4 };

            new UsageEstimationSetupCollection().CheckForGroupInSetup(l_iKey, ref l_iUses);
            // No setup holds root key 1 in a slot, so this count is 0; because it started at -1,
            // the assert also shows the call writes the ref value when nothing matches.
            new UsageEstimationSetupCollection().CheckForGroupInSetup(1, ref l_iRootUses);
            Assert.True(l_objLoaded.LoadByKey().IsSuccess);

            Assert.Equal(4, l_iUses);
            Assert.Equal(0, l_iRootUses);
            // Loading by key fills in the group ID of the slot's group, not just its key.
            Assert.Equal("Default", l_objLoaded.DefaultExchangeRemoveRuleGroup.UsageEstimateRuleGroupID);
            Assert.Equal(3, l_objLoaded.MaximumConsecutiveEstimations);
        }
    }
}
