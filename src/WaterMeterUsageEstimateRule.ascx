<%@ Control Language="C#" %>
<%-- A rule. --%>
<wx:EditBox ID="ebRuleID" DataMember="UsageEstimateRule.UsageEstimateRuleID" Enabled="false" />
<wx:EditBox ID="ebRuleGroupID" DataMember="UsageEstimateRule.UsageEstimateRuleGroup.UsageEstimateRuleGroupID" Enabled="false" />
<wx:EditBox ID="ebCalOrder" DataMember="UsageEstimateRule.CalculationOrder" Enabled="false" />
<wx:EditBox ID="ebDescription" DataMember="UsageEstimateRule.Description" Enabled="false" />
<wx:CheckBox ID="chkIsExceptionRule" DataMember="UsageEstimateRule.IsException" Enabled="false" />
<wx:EditBox ID="ebExceptionDescription" DataMember="UsageEstimateRule.ExceptionDescription" Enabled="false" />
<wx:EditBox ID="ebConditionFormula" DataMember="UsageEstimateRule.ConditionFormula.HandlerDisplayName" Enabled="false" />
<wx:EditBox ID="ebEstimationFormula" DataMember="UsageEstimateRule.UsageEstimateFormula.HandlerDisplayName" Enabled="false" />
<wx:EditBox ID="ebHighConditionFormula" DataMember="UsageEstimateRule.HighConditionFormula.HandlerDisplayName" Enabled="false" />
<wx:EditBox ID="ebHighEstimationFormula" DataMember="UsageEstimateRule.HighUsageEstimateFormula.HandlerDisplayName" Enabled="false" />
