/*
 * Wraps the native RFID calls behind IRFID: each property or method makes one native call and
 * turns a nonzero result into a NativeAccessException. Card events come from one shared background
 * thread, started by the first StateChanged subscription. That thread waits in HWApiRFIDGetEvent,
 * maps the native event code to RFIDEventType and passes it to EventCallback, which delivers it to
 * every handler of every registered instance. All instances share one static list and one lock.
 * Construction and Dispose add and remove the instance, and the thread exits after a wait once no
 * instance has handlers left.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Talteto.HWApi.Interface.RFID;

namespace Talteto.HWApi.Implementation
{
    /// <summary>
    /// "RFID" specific OpControl type implementation.
    /// </summary>
    ///
    internal class RFID : IRFID, IDisposable
    {
        /// <summary>
        /// Guards sInstances, every instance's handler list, sEventThread and
        /// sEventHandlersRegistered; the constructor, Dispose, the finalizer, event add and remove,
        /// EventCallback and the thread's exit check all take it.
        /// </summary>
        private readonly static object sEventHandlingLocker = new Object();
        /// <summary>
        /// Instances currently registered for event delivery; EventCallback walks it, and the
        /// remove accessor scans it to decide whether any handler remains.
        /// </summary>
        private static List<RFID> sInstances = new List<RFID>();
        /// <summary>
        /// Wait passed to each HWApiRFIDGetEvent call; it also bounds how long the thread keeps
        /// running after the last handler is removed, up to 5000 ms by default.
        /// </summary>
        private static int sEventThreadReadEventTimeoutMs = 5 * 1000;
        /// <summary>
        /// The single event reader thread, or null when none runs; the add accessor starts one only
        /// while this is null, and the thread sets it back to null under the lock just before it
        /// exits.
        /// </summary>
        private static Thread sEventThread = null;
        /// <summary>
        /// True while at least one instance has a subscribed handler; every add sets it, and remove
        /// clears it only after a scan finds all handler lists empty.
        /// </summary>
        private static bool sEventHandlersRegistered = false;

        /// <summary>
        /// Handlers of this instance only, changed only under sEventHandlingLocker.
        /// </summary>
        private List<RFIDEventHandler> mSubscribedEventHandler;

        /// <summary>
        /// Concrete event object whose settable Type fills the getter-only RFIDEvent.Type.
        /// </summary>
        internal class RFIDEventImpl : RFIDEvent
        {
            public RFIDEventType Type { get; set; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public RFID()
        {
            // Registering under the lock lets EventCallback and the remove scan see the instance
            // as soon as it is built.
            lock (sEventHandlingLocker)
            {
                mSubscribedEventHandler = new List<RFIDEventHandler>();
                sInstances.Add(this);
            }
        }

        #region IDisposable Support
        private bool disposedValue;

        /// <summary>
        /// disposedValue makes repeated calls harmless; once removed from sInstances the instance
        /// receives no events, and its handlers no longer count in the remove accessor's scan.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                lock (sEventHandlingLocker)
                {
                    sInstances.Remove(this);
                }
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        ~RFID()
        {
            // List.Remove on an instance that is already absent changes nothing, so running this
            // after Dispose has no effect.
            lock (sEventHandlingLocker)
            {
                sInstances.Remove(this);
            }
        }
        #endregion

        /// <summary>
        /// Check if RFID is available
        /// </summary>
        public bool IsAvailable
        {
            get
            {
                byte available = 0;
                // The native call writes into available; only the exact value 1 counts as
                // available, and any other byte yields false.
                int Result = NativeMethods.HWApiRFIDModuleAvailable(ref available);
                if (Result != 0)
                {
                    throw new NativeAccessException(new Exception(
                        string.Format("HWApiRFIDModuleAvailable failed with {0}", Result)));
                }

                return available == 1;
            }
        }

        /// <summary>
        /// Get the RFID card’s unique identifier
        /// </summary>
        public byte[] Uid
        {
            get
            {
                // The array takes the native UID length, while the copy below fills entries 0
                // through 7 from the struct fields b0 to b7.
                byte[] Uid = new byte[NativeMethods.cRFIDUidLen];
                NativeMethods.HWApiRFIDUid cUid = new NativeMethods.HWApiRFIDUid();
                // A nonzero result throws before the array is filled, so a returned array always
                // comes from a successful read.
                int Result = NativeMethods.HWApiRFIDGetUid(ref cUid);
                if (Result != 0)
                {
                    throw new NativeAccessException(new Exception(
                        string.Format("HWApiRFIDGetUid failed with {0}", Result)));
                }

                Uid[0] = cUid.b0;
                Uid[1] = cUid.b1;
                Uid[2] = cUid.b2;
                Uid[3] = cUid.b3;
                Uid[4] = cUid.b4;
                Uid[5] = cUid.b5;
                Uid[6] = cUid.b6;
                Uid[7] = cUid.b7;

                return Uid;
            }
        }

        /// <summary>
        /// Get the RFIDs additional memory area size
        /// </summary>
        public int UserDataSize
        {
            get
            {
                uint UserDataSize = 0;
                int Result = NativeMethods.HWApiRFIDGetUserDataSize(ref UserDataSize);
                if (Result != 0)
                {
                    throw new NativeAccessException(new Exception(
                        string.Format("HWApiRFIDGetUserDataSize failed with {0}", Result)));
                }
                return (int)UserDataSize;
            }
        }

        /// <summary>
        /// Read from the RFIDs additional memory area
        /// </summary>
        /// <param name="buffer">Buffer for received data</param>
        /// <param name="offset">Byte index in userdata where the read shall start</param>
        /// <param name="count">Number of bytes to read. offset + count must not exceed the size of the RFIDs user data area</param>
        /// <returns>Number of bytes read</returns>
        public int ReadUserData(byte[] buffer, int offset, int count)
        {
            // offset is the start index in the tag's user data, and no index into buffer is passed
            // to the native call, so only count is compared with buffer.Length; for example,
            // offset 16, count 4 and a 4-byte buffer pass these checks and request user-data bytes
            // 16 to 19.
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }
            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException("offset");
            }
            if ((count < 0) || (buffer.Length < count))
            {
                throw new ArgumentOutOfRangeException("count");
            }

            // Both values are non-negative after the checks, so the uint casts keep their values.
            int Result = NativeMethods.HWApiRFIDReadUserData((uint)offset, buffer, (uint)count);
            if (Result != 0)
            {
                throw new NativeAccessException(new Exception(
                    string.Format("HWApiRFIDReadUserData failed with {0}", Result)));
            }

            // Returns the requested count after a successful call, not a count reported by the
            // native layer.
            return count;
        }

        /// <summary>
        /// Write to the RFIDs additional memory area
        /// </summary>
        /// <param name="buffer">The data to be written</param>
        /// <param name="offset">Byte index in userdata where the write shall start</param>
        /// <param name="count">Number of bytes to write. offset + count must not exceed the size of the RFIDs user data area</param>
        public void WriteUserData(byte[] buffer, int offset, int count)
        {
            // Same checks as ReadUserData: offset indexes the user data, and only count is
            // compared with buffer.Length before the native write.
            if (buffer == null)
            {
                throw new ArgumentNullException("buffer");
            }
            if (offset < 0)
            {
                throw new ArgumentOutOfRangeException("offset");
            }
            if ((count < 0) || (buffer.Length < count))
            {
                throw new ArgumentOutOfRangeException("count");
            }

            int Result = NativeMethods.HWApiRFIDWriteUserData((uint)offset, buffer, (uint)count);
            if (Result != 0)
            {
                throw new NativeAccessException(new Exception(
                    string.Format("HWApiRFIDWriteUserData failed with {0}", Result)));
            }
        }

        /// <summary>
        /// Controls the LED of the RFID.
        /// </summary>
        /// <param name="led">Number of the LED. Must be 0</param>
        /// <param name="state">LED state</param>
        public void SetLedState(int led, Interface.OpControls.LedState state)
        {
            int ledState;
            // Only Off and On map to native LED values; Unknown and Blink fall to default and
            // throw before any native call.
            switch (state)
            {
                case Interface.OpControls.LedState.Off:
                    ledState = NativeMethods.cRFIDLedStateOff;
                    break;

                case Interface.OpControls.LedState.On:
                    ledState = NativeMethods.cRFIDLedStateOn;
                    break;

                default:
                    throw new ArgumentOutOfRangeException("state");
            }

            // led is cast to uint and passed on unchecked, so the native result decides whether
            // the index is accepted.
            int Result = NativeMethods.HWApiRFIDSetLED((uint)led, ledState);
            if (Result != 0)
            {
                throw new NativeAccessException(new Exception(
                    string.Format("HWApiRFIDSetLED failed with {0}", Result)));
            }
        }

        /// <summary>
        /// Get or sets the event read timeout used within the event receiving thread. (Default value: 5000ms)
        /// </summary>
        public static int EventThreadReadEventTimeoutMs
        {
            // Read again at the top of each loop pass, so a change takes effect from the next
            // native wait.
            get { return sEventThreadReadEventTimeoutMs; }
            set { sEventThreadReadEventTimeoutMs = value; }
        }

        /// <summary>
        /// For internal use only. This function is called in a sperate thread by the device support 
        /// and keeps reading event queue. It's set by the first subscription to an object
        /// </summary>
        public static void GetEventThread()
        {
            // Each pass waits for one native event, dispatches or traces it, and then checks under
            // the lock whether to exit; because the check follows the wait, a thread whose last
            // handler was removed keeps running until the current wait ends.
            while (true)
            {
                // Catching here keeps the thread alive when a native call or a subscriber's
                // handler throws; the remaining handlers for that event are skipped and the error
                // is traced.
                try
                {
                    int Result;
                    int EventType = 0;
                    int Timeout = EventThreadReadEventTimeoutMs;

                    Result = NativeMethods.HWApiRFIDGetEvent(Timeout, ref EventType);
                    switch (Result)
                    {
                        // HWAPI_NO_MSG
                        case NativeMethods.cHWApiResultTimeout:
                            // A timeout is the normal idle case and is only traced at information
                            // level.
                            Trace.TraceInformation("HWApiRFIDGetEvent timeout ({0}ms)", Timeout);
                            break;

                        // HWAPI_OK
                        case NativeMethods.cHWApiResultOk:
                            RFIDEventType type;
                            switch (EventType)
                            {
                                // card attached
                                case NativeMethods.cRFIDEventCardAttached:
                                    type = RFIDEventType.CardAttached;
                                    break;

                                // card detached
                                case NativeMethods.cRFIDEventCardDetached:
                                    type = RFIDEventType.CardDetached;
                                    break;

                                default:
                                    // Unrecognized native codes still reach subscribers, as
                                    // RFIDEventType.Unknown.
                                    type = RFIDEventType.Unknown;
                                    break;
                            }

                            EventCallback(type);
                            break;

                        default:
                            // Other results are traced, and the loop simply waits again on its
                            // next pass.
                            Trace.TraceError("HWApiRFIDGetEvent failed with result {0}", Result);
                            break;
                    }

                }
                catch (Exception e)
                {
                    Trace.TraceError("HWApiRFIDGetEvent failed with: {0}", e.Message);
                }

                lock (sEventHandlingLocker)
                {
                    // If a subscription arrived before this check, the flag is true again and the
                    // thread keeps running; sEventThread was still set, so the add accessor
                    // started no second thread.
                    if (!sEventHandlersRegistered)
                    {
                        sEventThread = null;
                        Trace.TraceInformation("RFID event tread exit");
                        break;
                    }
                }
            }
        }

        public static void EventCallback(RFIDEventType eventType)
        {
            bool sendToListener = false;
            // One event object is shared by all handlers, while the sender passed differs per
            // instance.
            RFIDEventImpl evt = new RFIDEventImpl() { Type = eventType };

            // Handlers run while the lock is held, so subscribe, unsubscribe, construction and
            // Dispose on other threads wait until all handlers return; the ToArray snapshots let a
            // handler change these lists on this thread without breaking the loops.
            lock (sEventHandlingLocker)
            {
                foreach (RFID instance in sInstances.ToArray())
                {
                    foreach (RFIDEventHandler handler in instance.mSubscribedEventHandler.ToArray())
                    {
                        handler.Invoke(instance, evt);
                        sendToListener = true;
                    }
                }
            }

            // When no handler received the event, it is only traced.
            if (!sendToListener)
            {
                Trace.TraceInformation("RFID event: type={0}", eventType);
            }
        }

        /// <summary>
        /// Event listener subscription management
        /// </summary>
        public event RFIDEventHandler StateChanged
        {
            add
            {
                lock (sEventHandlingLocker)
                {
                    mSubscribedEventHandler.Add(value);
                    // Set on every add, so a thread still finishing its last wait sees it and
                    // stays alive.
                    sEventHandlersRegistered = true;

                    if (sEventThread == null)
                    {
                        sEventThread = new Thread(GetEventThread);
                        // A background thread does not keep the process alive at exit.
                        sEventThread.IsBackground = true;
                        sEventThread.Start();
                    }
                }
            }

            remove
            {
                lock (sEventHandlingLocker)
                {
                    // List.Remove drops one occurrence; removing a handler that was never added
                    // changes nothing, but the scan below still runs.
                    mSubscribedEventHandler.Remove(value);

                    bool eventHandlersRegistered = false;
                    // Only instances still in sInstances count, so handlers left on a disposed
                    // instance are ignored.
                    foreach (RFID instance in sInstances)
                    {
                        if (instance.mSubscribedEventHandler.Count > 0)
                        {
                            eventHandlersRegistered = true;
                            break;
                        }
                    }

                    // Clearing the flag does not stop the thread directly; the thread exits after
                    // its current wait returns.
                    if (!eventHandlersRegistered)
                    {
                        sEventHandlersRegistered = false;
                    }
                }
            }
        }

    } // end of RFID class
}
