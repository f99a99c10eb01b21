<%@ Page Language="C#" %>
<%-- Modal dialog: create or edit a rule. --%>
<wx:EditBox ID="ebRuleID" DataMember="UsageEstimateRule.UsageEstimateRuleID" Required="true" />
<wx:EditBox ID="ebRuleGroupID" DataMember="UsageEstimateRule.UsageEstimateRuleGroup.UsageEstimateRuleGroupID" Enabled="false" />
<wx:DropDownBox ID="ddbCalOrder" DataMember="UsageEstimateRule.CalculationOrder" />
<wx:EditBox ID="ebDescription" DataMember="UsageEstimateRule.Description" />
<wx:CheckBox ID="chkIsExceptionRule" DataMember="UsageEstimateRule.IsException" OnClick="OnSelectCheckBox" />
<wx:EditBox ID="ebExceptionDescription" DataMember="UsageEstimateRule.ExceptionDescription" Enabled="false" />
<wx:EditBox ID="ebConditionFormula" DataMember="UsageEstimateRule.ConditionFormula.HandlerDisplayName" />
<wx:Button ID="btnConditionFormula" Text="..." OnClick="OnClickPopupConditionFormula" />
<wx:EditBox ID="ebEstimationFormula" DataMember="UsageEstimateRule.UsageEstimateFormula.HandlerDisplayName" />
<wx:Button ID="btnEstimationFormula" Text="..." OnClick="OnClickPopupEstimationFormula" />
<wx:EditBox ID="ebHighConditionFormula" DataMember="UsageEstimateRule.HighConditionFormula.HandlerDisplayName" />
<wx:Button ID="btnHighConditionFormula" Text="..." OnClick="OnClickPopupHighConditionFormula" />
<wx:EditBox ID="ebHighEstimationFormula" DataMember="UsageEstimateRule.HighUsageEstimateFormula.HandlerDisplayName" />
<wx:Button ID="btnHighEstimationFormula" Text="..." OnClick="OnClickPopupHighEstimationFormula" />
<wx:Button ID="btnSave" Text="Save" OnClick="OnClickSave" />
