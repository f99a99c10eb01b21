<%@ Page Language="C#" %>
<%-- Modal dialog: edit the usage estimation setup. --%>
<wx:DropDownBox ID="ddbDefaultCycleRoute" />
<wx:DropDownBox ID="ddbDefaultSingleCycleRoute" />
<wx:DropDownBox ID="ddbDefaultNonCycleReadGroup" />
<wx:DropDownBox ID="ddbDefaultExchRuleGroup" />
<wx:EditBox ID="ebMaxConEstimation" DataMember="UsageEstimationSetup.MaximumConsecutiveEstimations" />
<wx:Button ID="btnSave" Text="OK" OnClick="OnSaveClick" />
