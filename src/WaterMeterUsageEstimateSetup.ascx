<%@ Control Language="C#" %>
<%-- The setup: its four default rule groups. --%>
<wx:EditBox ID="ebDefaultCycleRoute" DataMember="UsageEstimationSetup.DefaultCycleRouteRuleGroup.UsageEstimateRuleGroupID" Enabled="false" />
<wx:EditBox ID="ebDefaultSingleCycleRoute" DataMember="UsageEstimationSetup.DefaultSingleCycleRuleGroup.UsageEstimateRuleGroupID" Enabled="false" />
<wx:EditBox ID="ebDefaultNonCycleReadGroup" DataMember="UsageEstimationSetup.DefaultSingleNonCycleRuleGroup.UsageEstimateRuleGroupID" Enabled="false" />
<wx:EditBox ID="ebDefaultExchRuleGroup" DataMember="UsageEstimationSetup.DefaultExchangeRemoveRuleGroup.UsageEstimateRuleGroupID" Enabled="false" />
<wx:Button ID="btnModifySetup" Text="Edit" OnClick="OnClickModifySetup" />
<wx:Button ID="btnCreateSetup" Text="Create" OnClick="OnClickCreateSetup" />
