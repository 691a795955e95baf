namespace Talteto.HWApi.Interface
{
    /// <summary>
    /// Interface for HW API 
    /// 
    /// use OpenHWApi to get the interface
    /// </summary>
    public interface IHWApi
    {
        /// <summary>
        /// Get operator controls object
        /// </summary>
        OpControls.IOpControls OpControls { get; }

        /// <summary>
        /// Get type label object
        /// </summary>
        TypeLabel.ITypeLabel TypeLabel { get; }

        /// <summary>
        /// Get diag object
        /// </summary>
        Diag.IDiag Diag { get; }

        /// <summary>
        /// Get connection box object
        /// </summary>
        ConnectionBox.IConnectionBox ConnectionBox { get; }
    }

    /// <summary>
    /// Interface for HW API 2 
    /// 
    /// use OpenHWApi2 to get the interface
    /// </summary>
    public interface IHWApi2 : IHWApi
    {
        /// <summary>
        /// Get RFID object
        /// </summary>
        RFID.IRFID RFID { get; }
    }
}
