using M = Talteto.HWApi.Interface;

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
        M.OpControls.IOpControls OpControls { get; }

        /// <summary>
        /// Get type label object
        /// </summary>
        M.TypeLabel.ITypeLabel TypeLabel { get; }

        /// <summary>
        /// Get diag object
        /// </summary>
        M.Diag.IDiag Diag { get; }

        /// <summary>
        /// Get connection box object
        /// </summary>
        M.ConnectionBox.IConnectionBox ConnectionBox { get; }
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
        M.RFID.IRFID RFID { get; }
    }
}
