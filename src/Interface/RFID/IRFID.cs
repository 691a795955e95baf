/*
 * Declares the RFID contract implemented by the RFID class and the event types it raises:
 * CardAttached is 1, CardDetached is 2, and Unknown, 0, covers unrecognized native events.
 */
namespace Talteto.HWApi.Interface.RFID
{
    public interface IRFID : System.IDisposable
    {
        bool IsAvailable { get; }
        byte[] Uid { get; }
        int UserDataSize { get; }
        int ReadUserData(byte[] buffer, int offset, int count);
        void WriteUserData(byte[] buffer, int offset, int count);
        void SetLedState(int led, global::Talteto.HWApi.Interface.OpControls.LedState state);
        event global::Talteto.HWApi.Interface.RFID.RFIDEventHandler StateChanged;
    }
    public interface RFIDEvent
    {
        global::Talteto.HWApi.Interface.RFID.RFIDEventType Type { get; }
    }
    /// <summary>
    /// sender is the RFID instance whose handler list is being called.
    /// </summary>
    public delegate void RFIDEventHandler(object sender, global::Talteto.HWApi.Interface.RFID.RFIDEvent e);
    public enum RFIDEventType
    {
        Unknown = 0,
        CardAttached = 1,
        CardDetached = 2,
    }
}
