namespace Welririx.MeterManagement.Water
{
    /// <summary>
    /// Access rights of the water meter management functions.
    /// </summary>
    public enum MeterManagementWaterFunctionAccess
    {
        ModifyUsageEstimationSetup = 9760
    }
}
