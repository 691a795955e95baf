namespace Talteto.HWApi.Interface.Diag
{
    /// <summary>
    /// Unknown is -1 here but 0 in BatteryChargeStatus. A default value therefore means Offline
    /// here and Unknown there.
    /// </summary>
    public enum BatteryAcLineStatus
    {
        Unknown = -1,
        Offline = 0,
        Online = 1
    }

    /// <summary>
    /// Values rise as the charge falls, from High = 1 to Critical = 4.
    /// </summary>
    public enum BatteryChargeStatus
    {
        Unknown = 0,
        High = 1,
        Middle = 2,
        Low = 3,
        Critical = 4
    };

    public interface BatteryStatus
    {
        /// <summary>
        /// Batterie status lade modus
        /// </summary>
        BatteryAcLineStatus AcLineStatus { get; }

        /// <summary>
        /// Batterie status lade information
        /// </summary>
        BatteryChargeStatus ChargeStatus { get; }

        /// <summary>
        /// Batterie is Laden 
        /// </summary>
        bool IsCharging { get; }

        /// <summary>
        /// Batterie Leben anzeige in %
        /// </summary>
        int LifePercent { get; }

        /// <summary>
        /// Batterie Zeit in sekunden
        /// </summary>
        int LifeTime { get; }
    }

    /// <summary>
    /// CpuTemp and FanSpeed are scaled integers: a CpuTemp of 45000 means 45 degC.
    /// </summary>
    public interface IDiag
    {
        /// <summary>
        /// Cpu temperature in 1/1000 degC
        /// </summary>
        int CpuTemp { get; }

        /// <summary>
        /// Control fan speed in 1/1000 rpm
        /// </summary>
        int FanSpeed { get; }

        /// <summary>
        /// Flag is a battery inside
        /// </summary>
        bool BatteryStatusAvailable { get; }

        /// <summary>
        /// Get battery status
        /// </summary>
        /// <returns>BatteryStatus objtect with battery infromation</returns>
        BatteryStatus GetBatteryStatus();
    }
}
