/*
 * Wraps the native connection box API: calls query device info, address switch and work area or
 * send connect, disconnect and cancel commands, and unexpected nonzero native results become
 * NativeAccessException. Notifications come from two static background threads that block on
 * native waits with a shared timeout: one passes address switch changes to StateChanged
 * subscribers, the other decodes typed events for the nine other events. One static lock guards
 * the static list of live instances, every subscriber list, both thread references and both
 * "handlers registered" flags. A thread starts with the first handler of its kind and exits after
 * a wait once no instance holds such a handler.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Talteto.HWApi.Interface.ConnectionBox;

namespace Talteto.HWApi.Implementation
{
    /// <summary>
    /// Connection box wrapper
    /// </summary>
    internal class ConnectionBox : IConnectionBox2, IConnectionBox3
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public ConnectionBox()
        {
            // The lists are created and the instance is added to sInstances under the same lock
            // the event threads use to walk that list, so a dispatch loop never finds this
            // instance with null subscriber lists.
            lock (sEventHandlingLocker)
            {
                mSubscribedEventHandler = new List<ConnectionBoxEventHandler>();
                mSubscribedAddressChangedEventHandler = new List<ConnectionBoxAddressChangedEventHandler>();
                mSubscribedDetectedEventHandler = new List<ConnectionBoxDetectedEventHandler>();
                mSubscribedConnectPossibleEventHandler = new List<ConnectionBoxConnectPossibleEventHandler>();
                mSubscribedConnectNotPossibleEventHandler = new List<ConnectionBoxConnectNotPossibleEventHandler>();
                mSubscribedConnectedEventHandler = new List<ConnectionBoxConnectedEventHandler>();
                mSubscribedDisconnectPossibleEventHandler = new List<ConnectionBoxDisconnectPossibleEventHandler>();
                mSubscribedDisconnectNotPossibleEventHandler = new List<ConnectionBoxDisconnectNotPossibleEventHandler>();
                mSubscribedNotDetectedEventHandler = new List<EventHandler>();
                mSubscribedWalUpdateEventHandler = new List<ConnectionBoxWalEventHandler>();

                // From here on the static list keeps a reference to this instance until Dispose or
                // the finalizer removes it; the event threads reach subscribers only through this
                // list.
                sInstances.Add(this);
            }
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~ConnectionBox()
        {
            lock (sEventHandlingLocker)
            {
                // Removing an instance that Dispose already took out leaves the list unchanged.
                sInstances.Remove(this);
            }
        }

        /// <summary>
        /// Get info
        /// </summary>
        /// <returns>Connection box info</returns>
        public ConnectionBoxInfo GetInfo()
        {
            // These defaults describe a box that is not connected and are returned as they are
            // when either native call answers "not connected".
            var retv = new ConnectionBoxInfoImpl
            {
                SerialNumber = 0,
                Address = 0,
                Connected = false,
            };

            NativeMethods.TypePltDeviceInfo nativeDeviceInfo = new NativeMethods.TypePltDeviceInfo();
            // This is a two-step query: device info first, then the address switch, and the fields
            // are filled and Connected is set only when both return 0. A "not connected" result
            // from either step returns the defaults, and any other nonzero code throws with the
            // failing function and code in the message. Example: device info returns 0 and the
            // address switch returns cHWApiResultNotConnected, so the result has SerialNumber 0,
            // Address 0 and Connected false.
            int ret = NativeMethods.HWApiConnectionBoxGetDeviceInfo(ref nativeDeviceInfo);
            if (ret == 0)
            {
                UInt32 address = 0;
                ret = NativeMethods.HWApiConnectionBoxGetAddressSwitch(ref address);
                if (ret == 0)
                {
                    // Both the numeric and the text form of the serial number are copied, because
                    // Info reads the text form and the StateChanged callback fills both.
                    retv.SerialNumber = nativeDeviceInfo.serialNumber;
                    retv.SerialNumberText = nativeDeviceInfo.serialNumberText;
                    retv.Address = address;
                    retv.Connected = true;
                }
                else if (ret != NativeMethods.cHWApiResultNotConnected) //not connected
                {
                    // The inner Exception only carries the message; NativeAccessException takes
                    // its message from it.
                    throw new NativeAccessException(new Exception(string.Format("HWApiConnectionBoxGetAddressSwitch failed with {0}", ret)));
                }
            }
            else if (ret != NativeMethods.cHWApiResultNotConnected) //not connected
            {
                throw new NativeAccessException(new Exception(string.Format("HWApiConnectionBoxGetDeviceInfo failed with {0}", ret)));
            }

            return retv;
        }

        /// <summary>
        /// Add or remove connection box state-changed event handler
        /// </summary>
        public event ConnectionBoxEventHandler StateChanged
        {
            // This sets the shared flag and starts the address switch thread only if no thread
            // reference is held. If the thread is still in its final wait after all handlers were
            // removed, it sees the flag true again and keeps looping instead of exiting.
            add
            {
                lock (sEventHandlingLocker)
                {
                    mSubscribedEventHandler.Add(value);
                    sGetAddressSwitchEventHandlersRegistered = true;
                    if (sGetAddressSwitchEventThread == null)
                    {
                        // The background flag keeps this thread from holding the process open at
                        // shutdown.
                        sGetAddressSwitchEventThread = new System.Threading.Thread(ConnectionBox.GetAddressSwitchEventThread);
                        sGetAddressSwitchEventThread.IsBackground = true;
                        sGetAddressSwitchEventThread.Start();
                    }
                }
            }

            remove
            {
                lock (sEventHandlingLocker)
                {
                    // Removing a handler that was never added leaves the list unchanged, but the
                    // check below still runs.
                    mSubscribedEventHandler.Remove(value);
                    bool anySubscribed = false;
                    // Every instance is checked, not only this one, because the thread and the
                    // flag are shared; the flag is cleared only when no instance has a
                    // StateChanged handler left.
                    foreach (var instance in sInstances)
                    {
                        if (instance.mSubscribedEventHandler.Count > 0)
                        {
                            anySubscribed = true;
                            break;
                        }
                    }
                    if (!anySubscribed)
                    {
                        sGetAddressSwitchEventHandlersRegistered = false; //thread ends after read event timeout
                    }
                }
            }
        }

        #region IDisposable Support

        /// <summary>
        /// This makes a second Dispose call a no-op.
        /// </summary>
        bool disposedValue = false; // To detect redundant calls
        /// <summary>
        /// Dispose impl
        /// </summary>
        /// <param name="disposing">Flag</param>
        protected virtual void Dispose(bool disposing)
        {
            // Dispose only takes the instance out of the static list, so it no longer receives
            // dispatched events; its subscriber lists and the shared flags are left as they are.
            if (!disposedValue)
            {
                lock (sEventHandlingLocker)
                {
                    sInstances.Remove(this);
                }
                disposedValue = true;
            }
        }

        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
        }

        #endregion

        /// <summary>
        /// Connect
        /// </summary>
        public void Connect()
        {
            // Connect, Disconnect and Cancel differ only in the command constant they pass to
            // HWApiConnectionBoxSetCommand; any nonzero result, "not connected" included, throws
            // with the command value in the message.
            int command = NativeMethods.cHWApiConnectionBoxCommandConnect;
            int ret = NativeMethods.HWApiConnectionBoxSetCommand(command);
            if (ret != 0)
            {
                throw new NativeAccessException(new Exception(string.Format("HWApiConnectionBoxSetCommand {0} failed with {1}", command, ret)));
            }
        }

        /// <summary>
        /// Disconnect
        /// </summary>
        public void Disconnect()
        {
            // The same pattern as Connect, with the disconnect command.
            int command = NativeMethods.cHWApiConnectionBoxCommandDisconnect;
            int ret = NativeMethods.HWApiConnectionBoxSetCommand(command);
            if (ret != 0)
            {
                throw new NativeAccessException(new Exception(string.Format("HWApiConnectionBoxSetCommand {0} failed with {1}", command, ret)));
            }
        }

        /// <summary>
        /// Cancel
        /// </summary>
        public void Cancel()
        {
            // The same pattern as Connect, with the cancel command.
            int command = NativeMethods.cHWApiConnectionBoxCommandCancel;
            int ret = NativeMethods.HWApiConnectionBoxSetCommand(command);
            if (ret != 0)
            {
                throw new NativeAccessException(new Exception(string.Format("HWApiConnectionBoxSetCommand {0} failed with {1}", command, ret)));
            }
        }

        /// <summary>
        /// Get connected status
        /// </summary>
        public bool IsConnected
        {
            get
            {
                bool retv = false;

                NativeMethods.TypePltDeviceInfo nativeDeviceInfo = new NativeMethods.TypePltDeviceInfo();
                // Only device info is queried, without the address switch, so this can be true
                // while GetInfo reports Connected false because its address switch step answered
                // "not connected".
                int ret = NativeMethods.HWApiConnectionBoxGetDeviceInfo(ref nativeDeviceInfo);
                if (ret == 0)
                {
                    retv = true;
                }
                else if (ret == NativeMethods.cHWApiResultNotConnected) //not connected
                {
                    retv = false;
                }
                else
                {
                    throw new NativeAccessException(new Exception(string.Format("HWApiConnectionBoxGetDeviceInfo failed with {0}", ret)));
                }

                return retv;
            }
        }

        /// <summary>
        /// Get info
        /// </summary>
        /// <returns>Connection box info v2</returns>
        public IConnectionBoxInfo Info
        {
            get
            {
                // This goes through GetInfo, so it makes the same two native calls and throws the
                // same exceptions.
                var retv = new ConnectionBoxInfoImpl2();
                var info = GetInfo();
                retv.Address = info.Address;
                retv.IsConnected = info.Connected;
                // The text serial number goes into the v2 SerialNumber; the numeric serial is not
                // carried over.
                retv.SerialNumber = info.SerialNumberText;
                return retv;
            }
        }

        /// <summary>
        /// Get work area
        /// </summary>
        public IConnectionBoxWorkArea WorkArea
        {
            get
            {
                // Distance 0 and zone Unkown are what the caller gets when the native call
                // succeeds but reports a zone code not listed below.
                var retv = new ConnectionBoxWorkAreaImpl()
                {
                    Distance = 0,
                    Zone = ConnectionBoxWorkAreaZone.Unkown,
                };

                double distance = 0.0;
                int zone = -1;
                // Every nonzero result throws here, including "not connected", unlike GetInfo and
                // IsConnected.
                int ret = NativeMethods.HWApiConnectionBoxGetWorkAreaInfo(ref distance, ref zone);
                if (ret == 0)
                {
                    retv.Distance = distance;
                    switch (zone)
                    {
                        case NativeMethods.cConnectionBoxWorkAreaZoneNormal:
                            retv.Zone = ConnectionBoxWorkAreaZone.Normal;
                            break;
                        case NativeMethods.cConnectionBoxWorkAreaZoneWarning:
                            retv.Zone = ConnectionBoxWorkAreaZone.Warning;
                            break;
                        case NativeMethods.cConnectionBoxWorkAreaZoneAlarm:
                            retv.Zone = ConnectionBoxWorkAreaZone.Alarm;
                            break;
                        default:
                            // An unrecognized zone code is only traced; retv.Zone stays Unkown
                            // while the distance is still reported.
                            Trace.TraceInformation("HWApiConnectionBoxGetWorkAreaInfo unknown zone {0}", zone);
                            break;
                    }
                }
                else
                {
                    throw new NativeAccessException(new Exception(string.Format("HWApiConnectionBoxGetWorkAreaInfo failed with {0}", ret)));
                }

                return retv;
            }
        }

        /// <summary>
        /// Get address switch event thread blocking wait time
        /// </summary>
        public static int EventThreadReadEventTimeoutMs
        {
            get
            {
                // Both event threads read this at the start of every wait, so a new value applies
                // from their next wait. It also bounds how long a thread runs on after its last
                // handler is removed, because the exit check only runs after a wait returns.
                return sEventThreadReadEventTimeoutMs;
            }

            set
            {
                // The value is stored as given, without a range check.
                sEventThreadReadEventTimeoutMs = value;
            }
        }

        /// <summary>
        /// Wait for events addresss switch change events in an endless loop
        /// </summary>
        public static void GetAddressSwitchEventThread()
        {
            int ret;

            // Each pass waits once for an address switch change, reports it and then checks under
            // the lock whether it should exit.
            while (true)
            {
                try
                {
                    UInt32 address = 0;
                    int timeoutMs = EventThreadReadEventTimeoutMs;
                    // The timeout is read into a local so the trace on timeout reports the value
                    // actually used, even if the property changes meanwhile.
                    ret = NativeMethods.HWApiConnectionBoxGetAddressSwitchEvent(timeoutMs, ref address);
                    if (ret == NativeMethods.cHWApiResultNotConnected) //not connected
                    {
                        // "Not connected" is reported as an event with connected false, serial 0,
                        // empty text and whatever address the native call left (it starts at 0).
                        AddressSwitchEventCallback(false, 0, string.Empty, address);
                    }
                    else if (ret == NativeMethods.cHWApiResultTimeout) //timeout
                    {
                        Trace.TraceInformation("HWApiConnectionBoxGetAddressSwitchEvent timeout ({0}ms)", timeoutMs);
                    }
                    else if (ret == 0)
                    {
                        NativeMethods.TypePltDeviceInfo nativeDeviceInfo = new NativeMethods.TypePltDeviceInfo();
                        ret = NativeMethods.HWApiConnectionBoxGetDeviceInfo(ref nativeDeviceInfo);
                        // A change was signalled, so the device info is read to attach the serial
                        // number. If that read fails, the change is still reported as connected,
                        // with serial 0 and empty text, and the failure code is traced.
                        if (ret == 0)
                        {
                            AddressSwitchEventCallback(true, nativeDeviceInfo.serialNumber, nativeDeviceInfo.serialNumberText, address);
                        }
                        else
                        {
                            AddressSwitchEventCallback(true, 0, string.Empty, address);
                            Trace.TraceInformation("HWApiConnectionBoxGetAddressSwitchEvent read device info failed with {0}", ret);
                        }
                    }
                    else
                    {
                        Trace.TraceError("HWApiConnectionBoxGetAddressSwitchEvent failed with result {0}", ret);
                    }
                }
                catch (Exception e)
                {
                    // Exceptions from the native calls or from subscriber handlers invoked through
                    // the callback are caught and traced here, so one failure does not end the
                    // thread.
                    Trace.TraceError("HWApiConnectionBoxGetAddressSwitchEvent failed with: {0}", e.Message);
                }

                //thread ends after read event timeout if no more event handlers are registered 
                lock (sEventHandlingLocker)
                {
                    // The exit check runs under the lock so it cannot interleave with an add:
                    // either the add sees the reference still set and relies on this loop, or it
                    // sees null after the exit and starts a new thread.
                    if (!sGetAddressSwitchEventHandlersRegistered)
                    {
                        // The thread clears its own reference before leaving so the next
                        // StateChanged add starts a fresh thread.
                        sGetAddressSwitchEventThread = null;
                        Trace.TraceInformation("ConnectionBox event tread exit");
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Callback for SerialNumber changed event (wrapper thread context) 
        /// </summary>
        /// <param name="connected">Connected flag</param>
        /// <param name="serialNumber">Serial number</param>
        /// <param name="serialNumberText">Serial number</param>
        /// <param name="address">New address</param>
        public static void AddressSwitchEventCallback(bool connected, UInt32 serialNumber, string serialNumberText, UInt32 address)
        {
            bool handled = false;
            // One args object is built per change and shared by every handler of every instance.
            ConnectionBoxInfoImpl eventArgs = new ConnectionBoxInfoImpl
            {
                Connected = connected,
                SerialNumber = serialNumber,
                SerialNumberText = serialNumberText,
                Address = address,
            };

            // Handlers run on the event thread while this lock is held. The ToArray snapshots let
            // a handler subscribe or unsubscribe, since the lock is re-entrant on the same thread,
            // without changing the collections being iterated. If a handler throws, the remaining
            // handlers miss this change and the exception goes to the calling thread loop.
            lock (sEventHandlingLocker)
            {
                foreach (var instance in sInstances.ToArray())
                {
                    foreach (ConnectionBoxEventHandler handler in instance.mSubscribedEventHandler.ToArray())
                    {
                        handler(instance, eventArgs);
                        handled = true;
                    }
                }
            }

            // handled is true once at least one StateChanged handler on any instance was invoked;
            // otherwise the change is only traced.
            if (!handled)
            {
                Trace.TraceInformation("ConnectionBox address switch event: connected={0}, serial={1}/{2}, address={3}", connected, serialNumber, serialNumberText, address);
            }
        }

        /// <summary>
        /// Start the event thread if not already started
        /// </summary>
        private void StartEventThread()
        {
            // Callers hold sEventHandlingLocker when they call this, which keeps the null test and
            // the start atomic with GetEventThread clearing the reference on exit.
            if (sEventThread == null)
            {
                sEventThread = new System.Threading.Thread(ConnectionBox.GetEventThread);
                sEventThread.IsBackground = true;
                sEventThread.Start();
            }
        }

        /// <summary>
        /// Check if event handlers are registered and set static flag if not
        /// </summary>
        private void CheckIfEventHandlersRegistered()
        {
            //we get here after an event handler was removed from
            //one of the event handler lists
            //check all lists
            bool anySubscribed = false;
            // Nine typed lists are checked across all instances; the StateChanged list is left out
            // because it belongs to the address switch thread. The lock is taken by the callers,
            // not here. This only clears the flag; the add accessors are what set it.
            foreach (var instance in sInstances)
            {
                if (instance.mSubscribedAddressChangedEventHandler.Count > 0
                   || instance.mSubscribedDetectedEventHandler.Count > 0
                   || instance.mSubscribedConnectPossibleEventHandler.Count > 0
                   || instance.mSubscribedConnectNotPossibleEventHandler.Count > 0
                   || instance.mSubscribedConnectedEventHandler.Count > 0
                   || instance.mSubscribedDisconnectPossibleEventHandler.Count > 0
                   || instance.mSubscribedDisconnectNotPossibleEventHandler.Count > 0
                   || instance.mSubscribedNotDetectedEventHandler.Count > 0
                   || instance.mSubscribedWalUpdateEventHandler.Count > 0
                )
                {
                    anySubscribed = true;
                    break;
                }
            }
            if (!anySubscribed)
            {
                sEventHandlersRegistered = false; //thread ends after read event timeout
            }
        }

        /// <summary>
        /// Address changed event
        /// </summary>
        public event ConnectionBoxAddressChangedEventHandler AddressChanged
        {
            // Each of the nine typed events follows this pattern: append to this instance's list,
            // mark handlers as registered and start the shared event thread if none is running.
            add
            {
                lock (sEventHandlingLocker)
                {
                    mSubscribedAddressChangedEventHandler.Add(value);
                    sEventHandlersRegistered = true;

                    StartEventThread();
                }
            }

            // Each remove accessor follows this pattern: drop the handler from this instance's
            // list, then clear the shared flag if no typed list on any instance still has an
            // entry.
            remove
            {
                lock (sEventHandlingLocker)
                {
                    mSubscribedAddressChangedEventHandler.Remove(value);
                    CheckIfEventHandlersRegistered();
                }
            }
        }

        /// <summary>
        /// Detected event
        /// </summary>
        public event ConnectionBoxDetectedEventHandler Detected
        {
            add
            {
                lock (sEventHandlingLocker)
                {
                    mSubscribedDetectedEventHandler.Add(value);
                    sEventHandlersRegistered = true;

                    StartEventThread();
                }
            }

            remove
            {
                lock (sEventHandlingLocker)
                {
                    mSubscribedDetectedEventHandler.Remove(value);
                    CheckIfEventHandlersRegistered();
                }
            }
        }

        /// <summary>
        /// ConnectPossible event
        /// </summary>
        public event ConnectionBoxConnectPossibleEventHandler ConnectPossible
        {
            add
            {
                lock (sEventHandlingLocker)
                {
                    mSubscribedConnectPossibleEventHandler.Add(value);
                    sEventHandlersRegistered = true;

                    StartEventThread();
                }
            }

            remove
            {
                lock (sEventHandlingLocker)
                {
                    mSubscribedConnectPossibleEventHandler.Remove(value);
                    CheckIfEventHandlersRegistered();
                }
            }
        }

        /// <summary>
        /// ConnectNotPossible event
        /// </summary>
        public event ConnectionBoxConnectNotPossibleEventHandler ConnectNotPossible
        {
            add
            {
                lock (sEventHandlingLocker)
                {
                    mSubscribedConnectNotPossibleEventHandler.Add(value);
                    sEventHandlersRegistered = true;

                    StartEventThread();
                }
            }

            remove
            {
                lock (sEventHandlingLocker)
                {
                    mSubscribedConnectNotPossibleEventHandler.Remove(value);
                    CheckIfEventHandlersRegistered();
                }
            }
        }

        /// <summary>
        /// Connected event
        /// </summary>
        public event ConnectionBoxConnectedEventHandler Connected
        {
            add
            {
                lock (sEventHandlingLocker)
                {
                    mSubscribedConnectedEventHandler.Add(value);
                    sEventHandlersRegistered = true;

                    StartEventThread();
                }
            }

            remove
            {
                lock (sEventHandlingLocker)
                {
                    mSubscribedConnectedEventHandler.Remove(value);
                    CheckIfEventHandlersRegistered();
                }
            }
        }

        /// <summary>
        /// DisconnectPossible event
        /// </summary>
        public event ConnectionBoxDisconnectPossibleEventHandler DisconnectPossible
        {
            add
            {
                lock (sEventHandlingLocker)
                {
                    mSubscribedDisconnectPossibleEventHandler.Add(value);
                    sEventHandlersRegistered = true;

                    StartEventThread();
                }
            }

            remove
            {
                lock (sEventHandlingLocker)
                {
                    mSubscribedDisconnectPossibleEventHandler.Remove(value);
                    CheckIfEventHandlersRegistered();
                }
            }
        }

        /// <summary>
        /// DisconnectNotPossible event
        /// </summary>
        public event ConnectionBoxDisconnectNotPossibleEventHandler DisconnectNotPossible
        {
            add
            {
                lock (sEventHandlingLocker)
                {
                    mSubscribedDisconnectNotPossibleEventHandler.Add(value);
                    sEventHandlersRegistered = true;

                    StartEventThread();
                }
            }

            remove
            {
                lock (sEventHandlingLocker)
                {
                    mSubscribedDisconnectNotPossibleEventHandler.Remove(value);
                    CheckIfEventHandlersRegistered();
                }
            }
        }

        /// <summary>
        /// NotDetected event
        /// </summary>
        public event EventHandler NotDetected
        {
            add
            {
                lock (sEventHandlingLocker)
                {
                    // NotDetected carries no data, so its list holds plain EventHandler delegates.
                    mSubscribedNotDetectedEventHandler.Add(value);
                    sEventHandlersRegistered = true;

                    StartEventThread();
                }
            }

            remove
            {
                lock (sEventHandlingLocker)
                {
                    mSubscribedNotDetectedEventHandler.Remove(value);
                    CheckIfEventHandlersRegistered();
                }
            }
        }

        /// <summary>
        /// WAL update event
        /// </summary>
        public event ConnectionBoxWalEventHandler WalUpdate
        {
            add
            {
                lock (sEventHandlingLocker)
                {
                    // WAL subscribers receive a distance and a zone decoded in EventCallback the
                    // same way the WorkArea property decodes them.
                    mSubscribedWalUpdateEventHandler.Add(value);
                    sEventHandlersRegistered = true;

                    StartEventThread();
                }
            }

            remove
            {
                lock (sEventHandlingLocker)
                {
                    mSubscribedWalUpdateEventHandler.Remove(value);
                    CheckIfEventHandlersRegistered();
                }
            }
        }

        /// <summary>
        /// Wait for events in an endless loop
        /// </summary>
        public static void GetEventThread()
        {
            int ret;

            // This has the same shape as the address switch loop, but one native helper returns
            // both an event type and a data structure, and only a 0 result is dispatched.
            while (true)
            {
                try
                {
                    int timeoutMs = EventThreadReadEventTimeoutMs;
                    int evtType = 0;
                    NativeMethods.HWApiConnectionBoxGetEventData evtData = new NativeMethods.HWApiConnectionBoxGetEventData();
                    // evtData holds a separate member per event type; EventCallback reads only the
                    // member matching evtType.
                    ret = NativeMethods.HWApiConnectionBoxGetEventHelper(timeoutMs, ref evtType, ref evtData);
                    if (ret == 0)
                    {
                        EventCallback(evtType, evtData);
                    }
                    else if (ret == NativeMethods.cHWApiResultTimeout) //timeout
                    {
                        Trace.TraceInformation("HWApiConnectionBoxGetEvent timeout ({0}ms)", timeoutMs);
                    }
                    else
                    {
                        Trace.TraceError("HWApiConnectionBoxGetEvent failed with result {0}", ret);
                    }
                }
                catch (Exception e)
                {
                    // Exceptions from the native helper or from subscriber handlers invoked by
                    // EventCallback are caught here, so the loop keeps running.
                    Trace.TraceError("HWApiConnectionBoxGetEvent failed with: {0}", e.Message);
                }

                //thread ends after read event timeout if no more event handlers are registered 
                lock (sEventHandlingLocker)
                {
                    // The flag is tested under the lock so an add racing with this exit either
                    // keeps the loop alive or finds the reference null and starts a new thread.
                    if (!sEventHandlersRegistered)
                    {
                        sEventThread = null;
                        Trace.TraceInformation("ConnectionBox event tread exit");
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Get string from event type
        /// </summary>
        /// <param name="evtType"></param>
        private static string GetEventName(int evtType)
        {
            // Only AddressChanged has a readable name; any other type is formatted with its
            // number, so type 5 becomes "event5".
            switch (evtType)
            {
                case NativeMethods.cHWApiConnectionBoxEventAddressChanged:
                    return "AddressChanged";
                default:
                    return string.Format("event{0}", evtType);
            }
        }

        /// <summary>
        /// Callback for connection box events (wrapper thread context)
        /// translate from native data/events to wrapper args
        /// serialize access to static event handler data
        /// </summary>
        /// <param name="evtType">Event type</param>
        /// <param name="evtData">Native event data</param>
        public static void EventCallback(int evtType, NativeMethods.HWApiConnectionBoxGetEventData evtData)
        {
            // handled records whether any handler of any instance received this event; only then
            // is the trace skipped.
            bool handled = false;

            lock (sEventHandlingLocker)
            {
                // For each registered instance only the subscriber list matching evtType is
                // invoked. Handlers run while this lock is held, on a ToArray snapshot, and a
                // throwing handler stops delivery of this event to all later handlers and
                // instances.
                foreach (var instance in sInstances.ToArray())
                {
                    switch (evtType)
                    {
                        case NativeMethods.cHWApiConnectionBoxEventAddressChanged:
                            {
                                // The args are built lazily on the first handler of each instance,
                                // so an instance without handlers for this type allocates nothing
                                // and each instance gets its own args object.
                                AddressChangedEventArgs eventArgs = null;
                                //generate EventArgs only once
                                foreach (ConnectionBoxAddressChangedEventHandler handler in instance.mSubscribedAddressChangedEventHandler.ToArray())
                                {
                                    if (eventArgs == null)
                                    {
                                        eventArgs = new AddressChangedEventArgs()
                                        {
                                            Address = evtData.addressChanged.address,
                                        };
                                    }
                                    handler(instance, eventArgs);
                                    handled = true;
                                }
                            }
                            break;
                        case NativeMethods.cHWApiConnectionBoxEventDetected:
                            {
                                DetectedEventArgs eventArgs = null;
                                //generate EventArgs only once
                                foreach (ConnectionBoxDetectedEventHandler handler in instance.mSubscribedDetectedEventHandler.ToArray())
                                {
                                    if (eventArgs == null)
                                    {
                                        // The native numeric serial number is passed to
                                        // subscribers as its decimal text via ToString.
                                        eventArgs = new DetectedEventArgs()
                                        {
                                            SerialNumber = evtData.detected.detectedDeviceInfo.serialNumber.ToString(),
                                        };
                                    }
                                    handler(instance, eventArgs);
                                    handled = true;
                                }
                            }
                            break;
                        case NativeMethods.cHWApiConnectionBoxEventConnectPossible:
                            {
                                ConnectPossibleEventArgs eventArgs = null;
                                //generate EventArgs only once
                                foreach (ConnectionBoxConnectPossibleEventHandler handler in instance.mSubscribedConnectPossibleEventHandler.ToArray())
                                {
                                    if (eventArgs == null)
                                    {
                                        // ConnectPossible carries both the address and the serial
                                        // number of the detected device.
                                        eventArgs = new ConnectPossibleEventArgs()
                                        {
                                            Address = evtData.connectPossible.address,
                                            DetectedSerialNumber = evtData.connectPossible.detectedDeviceInfo.serialNumber.ToString(),
                                        };
                                    }
                                    handler(instance, eventArgs);
                                    handled = true;
                                }
                            }
                            break;
                        case NativeMethods.cHWApiConnectionBoxEventConnectNotPossible:
                            {
                                ConnectNotPossibleEventArgs eventArgs = null;
                                //generate EventArgs only once
                                foreach (ConnectionBoxConnectNotPossibleEventHandler handler in instance.mSubscribedConnectNotPossibleEventHandler.ToArray())
                                {
                                    if (eventArgs == null)
                                    {
                                        eventArgs = new ConnectNotPossibleEventArgs()
                                        {
                                            DetectedSerialNumber = evtData.connectNotPossible.detectedDeviceInfo.serialNumber.ToString(),
                                        };
                                    }
                                    handler(instance, eventArgs);
                                    handled = true;
                                }
                            }
                            break;
                        case NativeMethods.cHWApiConnectionBoxEventConnected:
                            {
                                ConnectedEventArgs eventArgs = null;
                                //generate EventArgs only once
                                foreach (ConnectionBoxConnectedEventHandler handler in instance.mSubscribedConnectedEventHandler.ToArray())
                                {
                                    if (eventArgs == null)
                                    {
                                        eventArgs = new ConnectedEventArgs()
                                        {
                                            Address = evtData.connected.address,
                                            SerialNumber = evtData.connected.deviceInfo.serialNumber.ToString(),
                                        };
                                    }

                                    handler(instance, eventArgs);
                                    handled = true;
                                }
                            }
                            break;
                        case NativeMethods.cHWApiConnectionBoxEventDisconnectPossible:
                            {
                                DisconnectPossibleEventArgs eventArgs = null;
                                //generate EventArgs only once
                                foreach (ConnectionBoxDisconnectPossibleEventHandler handler in instance.mSubscribedDisconnectPossibleEventHandler.ToArray())
                                {
                                    if (eventArgs == null)
                                    {
                                        eventArgs = new DisconnectPossibleEventArgs()
                                        {
                                            SerialNumber = evtData.disconnectPossible.deviceInfo.serialNumber.ToString(),
                                        };
                                    }
                                    handler(instance, eventArgs);
                                    handled = true;
                                }
                            }
                            break;
                        case NativeMethods.cHWApiConnectionBoxEventDisconnectNotPossible:
                            {
                                DisconnectNotPossibleEventArgs eventArgs = null;
                                //generate EventArgs only once
                                foreach (ConnectionBoxDisconnectNotPossibleEventHandler handler in instance.mSubscribedDisconnectNotPossibleEventHandler.ToArray())
                                {
                                    if (eventArgs == null)
                                    {
                                        // DisconnectNotPossible reports two serial numbers: the
                                        // one detected and the one in the device info.
                                        eventArgs = new DisconnectNotPossibleEventArgs()
                                        {
                                            DetectedSerialNumber = evtData.disconnectNotPossible.detectedDeviceInfo.serialNumber.ToString(),
                                            SerialNumber = evtData.disconnectNotPossible.deviceInfo.serialNumber.ToString(),
                                        };
                                    }
                                    handler(instance, eventArgs);
                                    handled = true;
                                }
                            }
                            break;
                        case NativeMethods.cHWApiConnectionBoxEventNotDetected:
                            {
                                // Unlike the other cases, these args are created eagerly, even
                                // when the instance has no NotDetected handler.
                                System.EventArgs eventArgs = new System.EventArgs();
                                foreach (System.EventHandler handler in instance.mSubscribedNotDetectedEventHandler.ToArray())
                                {
                                    handler(instance, eventArgs);
                                    handled = true;
                                }
                            }
                            break;
                        case NativeMethods.cHWApiConnectionBoxEventWalUpdate:
                            {
                                WalEventArgs eventArgs = null;
                                //generate EventArgs only once
                                foreach (ConnectionBoxWalEventHandler handler in instance.mSubscribedWalUpdateEventHandler.ToArray())
                                {
                                    if (eventArgs == null)
                                    {
                                        // A native zone code outside the three known constants
                                        // leaves Unkown here and, unlike the WorkArea property, is
                                        // not traced.
                                        ConnectionBoxWorkAreaZone zone = ConnectionBoxWorkAreaZone.Unkown;
                                        switch (evtData.walUpdate.zone)
                                        {
                                            case NativeMethods.cConnectionBoxWorkAreaZoneNormal:
                                                zone = ConnectionBoxWorkAreaZone.Normal;
                                                break;
                                            case NativeMethods.cConnectionBoxWorkAreaZoneWarning:
                                                zone = ConnectionBoxWorkAreaZone.Warning;
                                                break;
                                            case NativeMethods.cConnectionBoxWorkAreaZoneAlarm:
                                                zone = ConnectionBoxWorkAreaZone.Alarm;
                                                break;
                                        }
                                        eventArgs = new WalEventArgs()
                                        {
                                            Distance = evtData.walUpdate.distance,
                                            Zone = zone,
                                        };
                                    }
                                    handler(instance, eventArgs);
                                    handled = true;
                                }
                            }
                            break;
                    }
                }
            }

            // An event type matched by no case, or one with no subscribers, ends up here and is
            // only traced by name.
            if (!handled)
            {
                Trace.TraceInformation("ConnectionBox event '{0}'", GetEventName(evtType));
            }
        }

        /// <summary>
        /// This single lock guards sInstances, every instance's subscriber lists, both thread
        /// references and both registered flags.
        /// </summary>
        private static readonly object sEventHandlingLocker = new object();
        private static List<ConnectionBox> sInstances = new List<ConnectionBox>();

        /// <summary>
        /// Both event threads share this wait; it defaults to 5000 ms.
        /// </summary>
        private static int sEventThreadReadEventTimeoutMs = 5000;

        /// <summary>
        /// This is null whenever no address switch thread is running; only the add accessor sets it
        /// and only the thread itself clears it.
        /// </summary>
        private static Thread sGetAddressSwitchEventThread = null;
        /// <summary>
        /// When false, the address switch thread exits after its current wait returns.
        /// </summary>
        private static bool sGetAddressSwitchEventHandlersRegistered = false;
        /// <summary>
        /// StateChanged subscribers of this instance, invoked by AddressSwitchEventCallback.
        /// </summary>
        private List<ConnectionBoxEventHandler> mSubscribedEventHandler;

        /// <summary>
        /// This is null whenever no typed event thread is running; StartEventThread sets it and
        /// GetEventThread clears it on exit.
        /// </summary>
        private static Thread sEventThread = null;
        /// <summary>
        /// When false, GetEventThread exits after its current wait; the add accessors set it and
        /// CheckIfEventHandlersRegistered clears it.
        /// </summary>
        private static bool sEventHandlersRegistered = false;
        private List<ConnectionBoxAddressChangedEventHandler> mSubscribedAddressChangedEventHandler;
        private List<ConnectionBoxDetectedEventHandler> mSubscribedDetectedEventHandler;
        private List<ConnectionBoxConnectPossibleEventHandler> mSubscribedConnectPossibleEventHandler;
        private List<ConnectionBoxConnectNotPossibleEventHandler> mSubscribedConnectNotPossibleEventHandler;
        private List<ConnectionBoxConnectedEventHandler> mSubscribedConnectedEventHandler;
        private List<ConnectionBoxDisconnectPossibleEventHandler> mSubscribedDisconnectPossibleEventHandler;
        private List<ConnectionBoxDisconnectNotPossibleEventHandler> mSubscribedDisconnectNotPossibleEventHandler;
        private List<EventHandler> mSubscribedNotDetectedEventHandler;
        private List<ConnectionBoxWalEventHandler> mSubscribedWalUpdateEventHandler;
    }
}
