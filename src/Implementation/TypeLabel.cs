/*
 * Reads the device type plate through one native call for the base device and copies its fields
 * into a DeviceInfoImpl, throwing NativeAccessException when the call fails.
 */
using System;
using Talteto.HWApi.Interface.TypeLabel;

namespace Talteto.HWApi.Implementation
{
    /// <summary>
    /// Settable implementation of the read-only DeviceInfo interface, filled field by field by
    /// GetDeviceInfo.
    /// </summary>
    internal class DeviceInfoImpl : DeviceInfo
    {
        public string DeviceName { get; set; }
        public string SerialNumberText { get; set; }
        public uint IbnTime { get; set; }
        public uint SerialNumber { get; set; }
        public uint OrderNumber { get; set; }
        public uint HardwareRervision { get; set; }
        public uint FunctionVariant { get; set; }
    }

    /// <summary>
    /// The TypeLabel class provides informations of the device's type plate
    /// </summary>
    public class TypeLabel : ITypeLabel
    {
        public DeviceInfo GetDeviceInfo()
        {
            DeviceInfoImpl deviceInfo = null;
            NativeMethods.TypePltDeviceInfo cDeviceInfo = new NativeMethods.TypePltDeviceInfo();
            // A nonzero result throws, while zero always creates and fills the object, so the
            // method never returns null; each call makes a fresh native read.
            int Result = NativeMethods.HWApiTypeLabelGetDeviceInfo(NativeMethods.cTypePltDeviceBase, ref cDeviceInfo);
            if (Result == 0)
            {
                deviceInfo = new DeviceInfoImpl();
                deviceInfo.DeviceName = cDeviceInfo.name;
                deviceInfo.SerialNumberText = cDeviceInfo.serialNumberText;
                deviceInfo.IbnTime = cDeviceInfo.ibnTime;
                deviceInfo.SerialNumber = cDeviceInfo.serialNumber;
                deviceInfo.OrderNumber = cDeviceInfo.orderNumber;
                deviceInfo.HardwareRervision = cDeviceInfo.hardwareRevision;
                deviceInfo.FunctionVariant = cDeviceInfo.functionVariant;
            }
            else
            {
                throw new NativeAccessException(new Exception(
                    string.Format("HWApiTypeLabelGetDeviceInfo failed with {0}", Result)));
            }

            return deviceInfo;
        }
    } // end of TypeLabel class
}
