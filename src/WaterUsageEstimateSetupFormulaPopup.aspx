<%@ Page Language="C#" Inherits="Welririx.MeterManagement.Water.WaterUsageEstimateSetupFormulaPopup" %>
<%-- Modal formula picker: the formulas (event handlers) of one event. --%>
<wx:Grid ID="grdFormula" DataSource="Formulas" KeyField="HandlerKey">
    <wx:Column ID="gcDispName" Field="HandlerDisplayName" />
</wx:Grid>
<wx:Button ID="btnSelect" Text="OK" OnClick="OnClickSelect" />
