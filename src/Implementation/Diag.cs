/*
 * Reads diagnostic sensors and battery state through native calls and maps native codes onto the
 * interface enums. Failures become NativeAccessException, except that BatteryStatusAvailable turns
 * the not-equipped result into false.
 */
using System;
using Talteto.HWApi.Interface.Diag;

namespace Talteto.HWApi.Implementation
{
    /// <summary>
    /// Diag wrapper
    /// </summary>
    internal class Diag : IDiag
    {
        /// <summary>
        /// CPU temp
        /// </summary>
        public int CpuTemp
        {
            get
            {
                int retv = 0;

                // The sensor is chosen by id, and the native call writes the reading into retv;
                // any nonzero result throws with the sensor id and code, so 0 is never returned in
                // place of a failure.
                int ret = NativeMethods.HWApiDiagGetSensor(NativeMethods.HWApiDiagSensorCpuTemp, ref retv);
                if (ret != 0)
                {
                    throw new NativeAccessException(new Exception(string.Format("HWApiDiagGetSensor for {0} failed with {1}", NativeMethods.HWApiDiagSensorCpuTemp, ret)));
                }

                return retv;
            }
        }

        /// <summary>
        /// Fan speed
        /// </summary>
        public int FanSpeed
        {
            get
            {
                int retv = 0;

                // The same pattern as CpuTemp, with the fan speed sensor id.
                int ret = NativeMethods.HWApiDiagGetSensor(NativeMethods.HWApiDiagSensorFanSpeed, ref retv);
                if (ret != 0)
                {
                    throw new NativeAccessException(new Exception(string.Format("HWApiDiagGetSensor for {0} failed with {1}", NativeMethods.HWApiDiagSensorFanSpeed, ret)));
                }

                return retv;
            }
        }

        /// <summary>
        /// Check if battery status is available
        /// </summary>
        public bool BatteryStatusAvailable
        {
            get
            {
                NativeMethods.HWApiDiagBatteryStatus status = new NativeMethods.HWApiDiagBatteryStatus();
                // This probes by fetching the full status and discarding it: 0 means available,
                // cHWApiResultNotEquipped means absent, and any other code throws.
                int ret = NativeMethods.HWApiDiagGetBatteryStatus(ref status);
                if (ret == 0)
                {
                    return true;
                }
                else if (ret == NativeMethods.cHWApiResultNotEquipped) // not available;
                {
                    return false;
                }
                else
                {
                    throw new NativeAccessException(new Exception(string.Format("HWApiDiagGetBatteryStatus failed with {0}", ret)));
                }
            }
        }

        /// <summary>
        /// Get battery status
        /// </summary>
        public BatteryStatus GetBatteryStatus()
        {
            BatteryStatusImpl retv = null;

            NativeMethods.HWApiDiagBatteryStatus status = new NativeMethods.HWApiDiagBatteryStatus();
            // Unlike BatteryStatusAvailable, a not-equipped result throws here, so callers check
            // availability first; on return retv is never null.
            int ret = NativeMethods.HWApiDiagGetBatteryStatus(ref status);
            if (ret == 0)
            {
                retv = new BatteryStatusImpl();

                // Native codes not listed map to Unknown rather than throwing, in both this switch
                // and the next.
                switch (status.acLineStatus)
                {
                    case NativeMethods.HWApiDiagBatteryAcLineStatusOffline:
                        retv.AcLineStatus = BatteryAcLineStatus.Offline;
                        break;
                    case NativeMethods.HWApiDiagBatteryAcLineStatusOnline:
                        retv.AcLineStatus = BatteryAcLineStatus.Online;
                        break;
                    default:
                        retv.AcLineStatus = BatteryAcLineStatus.Unknown;
                        break;
                }
                switch (status.chargeStatus)
                {
                    case NativeMethods.HWApiDiagBatteryChargeStatusHigh:
                        retv.ChargeStatus = BatteryChargeStatus.High;
                        break;
                    case NativeMethods.HWApiDiagBatteryChargeStatusMiddle:
                        retv.ChargeStatus = BatteryChargeStatus.Middle;
                        break;
                    case NativeMethods.HWApiDiagBatteryChargeStatusLow:
                        retv.ChargeStatus = BatteryChargeStatus.Low;
                        break;
                    case NativeMethods.HWApiDiagBatteryChargeStatusCritical:
                        retv.ChargeStatus = BatteryChargeStatus.Critical;
                        break;
                    default:
                        retv.ChargeStatus = BatteryChargeStatus.Unknown;
                        break;
                }
                // IsCharging tests a single flag bit, so other bits set in addInfoFlags do not
                // affect it: any value with the charging bit set gives true.
                retv.IsCharging = (status.addInfoFlags & NativeMethods.HWApiDiagBatteryStatusAddInfoFlagCharging) != 0;
                // The life values are copied unchanged, without range checks.
                retv.LifePercent = status.lifePercent;
                retv.LifeTime = status.lifeTime;
            }
            else
            {
                throw new NativeAccessException(new Exception(string.Format("HWApiDiagGetBatteryStatus failed with {0}", ret)));
            }

            return retv;
        }
    }

    /// <summary>
    /// Plain settable holder that GetBatteryStatus fills and returns as BatteryStatus.
    /// </summary>
    internal class BatteryStatusImpl : BatteryStatus
    {
        public BatteryAcLineStatus AcLineStatus
        {
            get;
            set;
        }

        public BatteryChargeStatus ChargeStatus
        {
            get;
            set;
        }

        public bool IsCharging
        {
            get;
            set;
        }

        public int LifePercent
        {
            get;
            set;
        }

        public Int32 LifeTime
        {
            get;
            set;
        }
    }
}
