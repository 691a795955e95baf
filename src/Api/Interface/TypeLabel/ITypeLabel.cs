using M = Talteto.HWApi.Interface.TypeLabel;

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
        M.DeviceInfo GetDeviceInfo();
    }
}
