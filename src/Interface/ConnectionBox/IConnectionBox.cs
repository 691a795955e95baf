using System;

namespace Talteto.HWApi.Interface.ConnectionBox
{
    /// <summary>
    /// Zone of the work area, reported together with its distance. In the tests the device zone
    /// code is one above these values: 1 gives Normal, 2 Warning and 3 Alarm.
    /// </summary>
    public enum ConnectionBoxWorkAreaZone
    {
        /// <summary>
        /// Unkown sits at -1 so that 0 can be Normal. A default-initialised zone therefore reads as
        /// Normal, not as unknown.
        /// </summary>
        Unkown = -1,
        Normal = 0,
        Warning = 1,
        /// <summary>
        /// Values rise with severity from Normal to Alarm, so ordered comparisons such as zone
        /// &gt;= Warning hold.
        /// </summary>
        Alarm = 2,
    }
    /// <summary>
    /// Interface anzeige connection box
    /// 
    /// use !! only 1 subcribers is supported !!
    /// </summary>
    public interface IConnectionBox : IDisposable
    {
        /// <summary>
        /// Gets the connected information
        /// </summary>
        [Obsolete("Use IConnectionBox3.Info property instead!")]
        ConnectionBoxInfo GetInfo();

        /// <summary>
        /// Event raised when connection is changed
        /// </summary>
        event ConnectionBoxEventHandler StateChanged;
    }

    /// <summary>
    /// Interface anzeige connection box (v2)
    /// 
    /// use !! only 1 subcribers is supported !!
    /// </summary>

    public interface IConnectionBox2 : IConnectionBox, IDisposable
    {
        /// <summary>
        /// Connect to connection box. This is only allowed after the detected event and an connect possible event!
        /// </summary>
        /// <remarks> Function no longer supported in subordinate layer</remarks>

        [Obsolete("Function no longer supported in subordinate layer")]
        void Connect();

        /// <summary>
        /// Disconnect from connection box. This is only allowed after the connected event and an disconnect possible event! 
        /// </summary>
        /// <remarks> Function no longer supported in subordinate layer</remarks>
        [Obsolete("Function no longer supported in subordinate layer")]
        void Disconnect();

        /// <summary>
        /// Cancel an ongoing connect or disconnect operation.
        /// </summary>
        /// <remarks> Function no longer supported in subordinate layer</remarks>
        [Obsolete("Function no longer supported in subordinate layer")]
        void Cancel();

        /// <summary>
        /// Get connected information.
        /// </summary>
        IConnectionBoxInfo Info { get; }

        /// <summary>
        /// Event raised when address is changed
        /// </summary>
        event ConnectionBoxAddressChangedEventHandler AddressChanged;

        /// <summary>
        /// Event raised when connection box is detected on connection box bus
        /// </summary>
        /// <remarks> Function no longer supported in subordinate layer</remarks>
        [Obsolete("Function no longer supported in subordinate layer")]
        event ConnectionBoxDetectedEventHandler Detected;

        /// <summary>
        /// Event raised when connection box is not/no longer detected on connection box bus
        /// </summary>
        /// <remarks> Function no longer supported in subordinate layer</remarks>
        [Obsolete("Function no longer supported in subordinate layer")]
        event EventHandler NotDetected;

        /// <summary>
        /// Event raised when connect is possible
        /// </summary>
        /// <remarks> Function no longer supported in subordinate layer</remarks>
        [Obsolete("Function no longer supported in subordinate layer")]
        event ConnectionBoxConnectPossibleEventHandler ConnectPossible;

        /// <summary>
        /// Event raised when connect is not possible
        /// </summary>
        /// <remarks> Function no longer supported in subordinate layer</remarks>
        [Obsolete("Function no longer supported in subordinate layer")]
        event ConnectionBoxConnectNotPossibleEventHandler ConnectNotPossible;

        /// <summary>
        /// Event raised when connection was successful
        /// </summary>
        /// <remarks> Function no longer supported in subordinate layer</remarks>
        [Obsolete("Function no longer supported in subordinate layer")]
        event ConnectionBoxConnectedEventHandler Connected;

        /// <summary>
        /// Event raised when disconnect is possible
        /// </summary>
        /// <remarks> Function no longer supported in subordinate layer</remarks>
        [Obsolete("Function no longer supported in subordinate layer")]
        event ConnectionBoxDisconnectPossibleEventHandler DisconnectPossible;

        /// <summary>
        /// Event raised when disconnect is not possible
        /// </summary>
        /// <remarks> Function no longer supported in subordinate layer</remarks>
        [Obsolete("Function no longer supported in subordinate layer")]
        event ConnectionBoxDisconnectNotPossibleEventHandler DisconnectNotPossible;

        /// <summary>
        /// This is the same work area as IConnectionBox3.WorkArea. The tests read it through both
        /// interfaces on one object.
        /// </summary>
        IConnectionBoxWorkArea WorkArea { get; }
    }

    /// <summary>
    /// Interface anzeige connection box (v3)
    /// 
    /// use !! only 1 subcribers is supported !!
    /// </summary>

    public interface IConnectionBox3 : IConnectionBox, IDisposable
    {
        /// <summary>
        /// Get currently configured Info.
        /// </summary>
        IConnectionBoxInfo Info { get; }

        /// <summary>
        /// Raised with the new distance and zone when the work area changes. Info and WorkArea can
        /// still be polled without subscribing.
        /// </summary>
        event ConnectionBoxWalEventHandler WalUpdate;

        /// <summary>
        /// Declared again because IConnectionBox3 does not derive from IConnectionBox2. A class
        /// implementing both can serve both Info and WorkArea members with single public
        /// properties.
        /// </summary>
        IConnectionBoxWorkArea WorkArea { get; }
    }
}
