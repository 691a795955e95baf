namespace Talteto.HWApi.Interface.TypeLabel
{
    /// <summary>
    /// Interface for type label
    /// </summary>
    public interface ITypeLabel
    {
        /// <summary>
        /// Get device info
        /// </summary>
        DeviceInfo GetDeviceInfo();
    }
}
