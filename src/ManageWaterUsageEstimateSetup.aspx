<%@ Page Language="C#" %>
<%-- The Usage Estimate Setup tab: the tree of rule groups and rules, and the detail pane. --%>
<wx:Tree ID="trRateTableSetupTree" Root="Root" RootText="Usage Estimation Setup" OnClick="OnClickNode" OnExpand="OnExpandNode" />
<wx:Container ID="uccDetailInfo" />
