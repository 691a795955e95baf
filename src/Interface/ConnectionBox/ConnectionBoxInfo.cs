/*
 * Declares the connection box event delegates and data shapes. ConnectionBoxInfo carries Connected
 * and a numeric plus text serial number, IConnectionBoxInfo carries IsConnected and a string
 * serial, and the work area carries a distance and a zone.
 */
namespace Talteto.HWApi.Interface.ConnectionBox
{
    public delegate void ConnectionBoxAddressChangedEventHandler(object sender, AddressChangedEventArgs e);
    /// <summary>
    /// Code that names an Obsolete delegate, like each marked one below, gets a compiler warning
    /// with this message.
    /// </summary>
    [global::System.Obsolete("No longer supported in subordinate layer")]
    public delegate void ConnectionBoxConnectNotPossibleEventHandler(object sender, ConnectNotPossibleEventArgs e);
    [global::System.Obsolete("No longer supported in subordinate layer")]
    public delegate void ConnectionBoxConnectPossibleEventHandler(object sender, ConnectPossibleEventArgs e);
    [global::System.Obsolete("No longer supported in subordinate layer")]
    public delegate void ConnectionBoxConnectedEventHandler(object sender, ConnectedEventArgs e);
    [global::System.Obsolete("No longer supported in subordinate layer")]
    public delegate void ConnectionBoxDetectedEventHandler(object sender, DetectedEventArgs e);
    [global::System.Obsolete("No longer supported in subordinate layer")]
    public delegate void ConnectionBoxDisconnectNotPossibleEventHandler(object sender, DisconnectNotPossibleEventArgs e);
    [global::System.Obsolete("No longer supported in subordinate layer")]
    public delegate void ConnectionBoxDisconnectPossibleEventHandler(object sender, DisconnectPossibleEventArgs e);
    /// <summary>
    /// Handler for IConnectionBox.StateChanged; its argument uses the ConnectionBoxInfo shape, not
    /// IConnectionBoxInfo.
    /// </summary>
    public delegate void ConnectionBoxEventHandler(object sender, ConnectionBoxInfo e);
    public interface ConnectionBoxInfo
    {
        bool Connected { get; }
        uint SerialNumber { get; }
        string SerialNumberText { get; }
        uint Address { get; }
    }
    public delegate void ConnectionBoxWalEventHandler(object sender, WalEventArgs e);
    public interface IConnectionBoxInfo
    {
        uint Address { get; }
        string SerialNumber { get; }
        bool IsConnected { get; }
    }

    public interface IConnectionBoxWorkArea
    {
        double Distance { get; }
        /// <summary>
        /// Zone uses ConnectionBoxWorkAreaZone, where Unkown is -1, and Normal, Warning and Alarm
        /// are 0, 1 and 2.
        /// </summary>
        global::Talteto.HWApi.Interface.ConnectionBox.ConnectionBoxWorkAreaZone Zone { get; }
    }
}
