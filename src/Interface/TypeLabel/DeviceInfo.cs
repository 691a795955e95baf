/*
 * Read-only type plate fields, which TypeLabel.GetDeviceInfo copies one to one from the native
 * device info.
 */
namespace Talteto.HWApi.Interface.TypeLabel
{
    /// <summary>
    /// Device info
    /// </summary>
    public interface DeviceInfo
    {
        string DeviceName { get; }
        string SerialNumberText { get; }
        uint IbnTime { get; }
        uint SerialNumber { get; }
        uint OrderNumber { get; }
        uint HardwareRervision { get; }
        uint FunctionVariant { get; }
    }
}
