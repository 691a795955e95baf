/*
 * Checks type label and diagnostic readings from HWApi.Get() against values fed in through
 * Device.Simulate. It covers each device info field, CPU temperature and fan speed read back
 * unchanged, and battery status both with a battery present and after it is removed.
 */
using Talteto.HWApi.Implementation;
using Talteto.HWApi.Interface.Diag;
using Xunit;

namespace Talteto.HWApi.Tests
{
    public class TypeLabelDiagTests
    {
        [Fact]
        public void GetDeviceInfoReadsTheTypeLabel()
        {
            Device.Simulate("typelabel PANEL-V20 SN-4711 1733000000 4711 80123 3 2");

            var info = HWApi.Get().TypeLabel.GetDeviceInfo();

            // The fields match the simulated words in order: name, serial text, time, serial
            // number, then order number, hardware revision and function variant.
            Assert.Equal(("PANEL-V20", "SN-4711", 1733000000u, 4711u), (info.DeviceName, info.SerialNumberText, info.IbnTime, info.SerialNumber));
            Assert.Equal((80123u, 3u, 2u), (info.OrderNumber, info.HardwareRervision, info.FunctionVariant));
        }

        [Fact]
        public void CpuTempAndFanSpeed()
        {
            Device.Simulate("sensor 4 51500");
            Device.Simulate("sensor 5 3100000");

            Assert.Equal(51500, HWApi.Get().Diag.CpuTemp);
            Assert.Equal(3100000, HWApi.Get().Diag.FanSpeed);
        }

        [Fact]
        public void BatteryStatusWithAndWithoutBattery()
        {
            var diag = HWApi.Get().Diag;
            Device.Simulate("battery 1 2 1 55 90");

            Assert.True(diag.BatteryStatusAvailable);
            var status = diag.GetBatteryStatus();
            Assert.Equal((BatteryAcLineStatus.Online, BatteryChargeStatus.Middle), (status.AcLineStatus, status.ChargeStatus));
            Assert.Equal((true, 55, 90), (status.IsCharging, status.LifePercent, status.LifeTime));

            Device.Simulate("battery none");
            Assert.False(diag.BatteryStatusAvailable);
            // With no battery, reading the status fails in the native layer instead of returning
            // an empty status.
            Assert.Throws<NativeAccessException>(() => diag.GetBatteryStatus());
            // A battery is put back so tests that run later find one present.
            Device.Simulate("battery 1 1 1 80 120");
        }
    }
}
