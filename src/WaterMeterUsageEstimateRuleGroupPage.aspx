<%@ Page Language="C#" %>
<%-- Modal dialog: create or edit a rule group, or edit a group's default rule (restricted). --%>
<wx:EditBox ID="ebRuleGroupID" DataMember="UsageEstimateRuleGroup.UsageEstimateRuleGroupID" Required="true" />
<wx:EditBox ID="ebDefaultGroupID" DataMember="UsageEstimateRuleGroup.UsageEstimateRuleGroupID" Visible="false" Enabled="false" />
<wx:EditBox ID="ebParentGroupID" DataMember="UsageEstimateRuleGroup.ParentGroup.UsageEstimateRuleGroupID" Enabled="false" />
<wx:EditBox ID="ebDefaultParentGroupID" DataMember="UsageEstimateRuleGroup.ParentGroup.UsageEstimateRuleGroupID" Visible="false" Enabled="false" />
<wx:EditBox ID="ebDescription" DataMember="UsageEstimateRuleGroup.Description" />
<wx:EditBox ID="ebConditionFormula" DataMember="UsageEstimateRuleGroup.ConditionFormula.HandlerDisplayName" />
<wx:Button ID="btnConditionFormula" Text="..." OnClick="OnSelectConditionPopup" />
<wx:EditBox ID="ebEstimationFormula" DataMember="UsageEstimateRuleGroup.DefaultEstimateFormula.HandlerDisplayName" />
<wx:Button ID="btnEstimationFormula" Text="..." OnClick="OnSelectEstimationFormulaPopup" />
<wx:EditBox ID="ebHighConditionFormula" DataMember="UsageEstimateRuleGroup.HighConditionFormula.HandlerDisplayName" />
<wx:Button ID="btnHighConditionFormula" Text="..." OnClick="OnSelectHighConditionPopup" />
<wx:EditBox ID="ebHighEstimationFormula" DataMember="UsageEstimateRuleGroup.HighDefaultEstimateFormula.HandlerDisplayName" />
<wx:Button ID="btnHighEstimationFormula" Text="..." OnClick="OnSelectHighEstimationFormulaPopup" />
<wx:Button ID="btnSave" Text="Save" OnClick="OnClickSave" />
