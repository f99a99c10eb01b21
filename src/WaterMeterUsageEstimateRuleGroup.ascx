<%@ Control Language="C#" %>
<%-- A rule group, or a group's default rule (the grid hidden), and the group's rules. --%>
<wx:EditBox ID="ebRuleGroupID" DataMember="UsageEstimateRuleGroup.UsageEstimateRuleGroupID" Enabled="false" />
<wx:EditBox ID="ebParentGroupID" DataMember="UsageEstimateRuleGroup.ParentGroup.UsageEstimateRuleGroupID" Enabled="false" />
<wx:EditBox ID="ebDescription" DataMember="UsageEstimateRuleGroup.Description" Enabled="false" />
<wx:EditBox ID="ebConditionFormula" DataMember="UsageEstimateRuleGroup.ConditionFormula.HandlerDisplayName" Enabled="false" />
<wx:EditBox ID="ebEstimationFormula" DataMember="UsageEstimateRuleGroup.DefaultEstimateFormula.HandlerDisplayName" Enabled="false" />
<wx:EditBox ID="ebHighConditionFormula" DataMember="UsageEstimateRuleGroup.HighConditionFormula.HandlerDisplayName" Enabled="false" />
<wx:EditBox ID="ebHighEstimationFormula" DataMember="UsageEstimateRuleGroup.HighDefaultEstimateFormula.HandlerDisplayName" Enabled="false" />
<wx:Grid ID="grdEstimationRule" DataSource="UsageEstimateRules" KeyField="UsageEstimateRuleKey" OrderField="CalculationOrder" OnDelete="OnDeleteRule" OnEdit="OnChangeRule">
    <wx:Column ID="gcCalOrder" Field="CalculationOrder" />
    <wx:Column ID="gcRuleID" Field="UsageEstimateRuleID" />
    <wx:Column ID="gcDescription" Field="Description" />
</wx:Grid>
