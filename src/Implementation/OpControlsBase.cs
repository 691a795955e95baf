using Talteto.HWApi.Interface.OpControls;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;

namespace Talteto.HWApi.Implementation
{
    /// <summary>
    /// Base of all operator control implementations: opens and closes the control by name
    /// and hands the events of the device to the subscribed controls.
    /// </summary>
    internal abstract class OpControlsBase : IOpControlsBase
    {
        /// <summary>
        /// Shared with derived classes, which hold it while changing their handler lists. The lock
        /// is reentrant, so a nested RegisterInstanceForEvents call on the same thread does not
        /// deadlock.
        /// </summary>
        protected readonly static object sEventHandlingLocker = new Object();
        /// <summary>
        /// Holds one entry per subscribed handler, so an instance can appear several times. Remove
        /// drops one entry, and RemoveAll drops them all.
        /// </summary>
        private static List<OpControlsBase> sInstances = new List<OpControlsBase>();
        /// <summary>
        /// Bounds how long the event thread waits before it checks sInstances again. An emptied
        /// list is noticed after at most about 1000 ms.
        /// </summary>
        private static readonly int sEventThreadReadEventTimeoutMs = 1000;
        /// <summary>
        /// Null whenever no event thread runs. Only the thread itself resets it, under
        /// sEventHandlingLocker, right before exiting.
        /// </summary>
        private static Thread sEventThread = null;

        private OpControlsType mType;
        private string mName;
        private long mHandle;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="type">Type of the operator control</param>
        protected OpControlsBase(OpControlsType type)
        {
            mType = type;
            mName = null;
            // cHWApiResultNotOk doubles as the "not opened" marker that Dispose tests.
            mHandle = NativeMethods.cHWApiResultNotOk;
        }

        /// <summary>
        /// Type of the control
        /// </summary>
        public OpControlsType Type => mType;

        /// <summary>
        /// Name of the control specified in Init
        /// </summary>
        public string Name => mName;

        /// <summary>
        /// HWApi handle of the opened control
        /// </summary>
        public long Handle => mHandle;

        /// <summary>
        /// Opens the control by name
        /// </summary>
        /// <param name="name">Name of the control, see IOpControlsInfo</param>
        /// <returns>false if the device refuses the control</returns>
        public virtual bool Init(string name)
        {
            try
            {
                long handle = NativeMethods.cHWApiResultNotOk;
                int status = NativeMethods.HWApiOpControlsOpenHelper(name, ref handle);
                if (status != 0)
                {
                    Trace.TraceError("HWApiOpControlsOpen {0} failed with {1}", name, status);
                    return false;
                }

                // Name and handle are stored only after a successful open. A failed Init leaves
                // the marker in place, so Dispose closes nothing.
                mName = name;
                mHandle = handle;
            }
            catch (Exception ex)
            {
                Trace.TraceError("HWApiOpControlsOpen {0} failed with: {1}", name, ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// For internal use only. Called by the event thread with each event of this control.
        /// </summary>
        /// <param name="evtData">Native event data</param>
        public virtual void EventCallback(NativeMethods.HWApiOpControlsReadEvent2Data evtData)
        {
        }

        /// <summary>
        /// Ends the subscriptions of this control and closes it
        /// </summary>
        public void Dispose()
        {
            lock (sEventHandlingLocker)
            {
                // Drops every subscription of this instance at once, however many handlers were
                // added.
                sInstances.RemoveAll(instance => instance == this);
            }

            if (mHandle != NativeMethods.cHWApiResultNotOk)
            {
                int status = NativeMethods.HWApiOpControlsCloseHelper(mHandle);
                if (status != 0)
                {
                    Trace.TraceError("HWApiOpControlsClose {0} failed with {1}", mName, status);
                }
                mHandle = NativeMethods.cHWApiResultNotOk;
            }
        }

        /// <summary>
        /// Subscribes an instance to the events of its control; called once per added event handler.
        /// Starts the event thread with the first subscription.
        /// </summary>
        /// <param name="instance">The subscribing control</param>
        public static void RegisterInstanceForEvents(OpControlsBase instance)
        {
            lock (sEventHandlingLocker)
            {
                sInstances.Add(instance);

                // The exiting thread clears this under the same lock, so a registration after an
                // exit always starts a new thread, never a second one alongside a running one.
                if (sEventThread == null)
                {
                    sEventThread = new Thread(ReadEventThread);
                    // A background thread does not keep the process alive at shutdown.
                    sEventThread.IsBackground = true;
                    sEventThread.Start();
                }
            }
        }

        /// <summary>
        /// Ends one subscription of an instance; called once per removed event handler.
        /// The event thread ends after its read when nothing is subscribed.
        /// </summary>
        /// <param name="instance">The unsubscribing control</param>
        public static void UnregisterInstanceForEvents(OpControlsBase instance)
        {
            lock (sEventHandlingLocker)
            {
                sInstances.Remove(instance);
            }
        }

        /// <summary>
        /// For internal use only. This function runs in a separate thread, reads the events of the
        /// subscribed controls and hands them to the controls.
        /// </summary>
        public static void ReadEventThread()
        {
            while (true)
            {
                long[] handles;
                lock (sEventHandlingLocker)
                {
                    if (sInstances.Count == 0)
                    {
                        sEventThread = null;
                        Trace.TraceInformation("OpControls event thread exit");
                        break;
                    }
                    // The array is a snapshot taken under the lock, so the native wait runs
                    // without holding it. Distinct is needed because an instance appears once per
                    // handler.
                    handles = sInstances.Select(instance => instance.Handle).Distinct().ToArray();
                }

                try
                {
                    long signalledHandle;
                    NativeMethods.HWApiOpControlsReadEvent2Data evtData;
                    int timeoutMs = sEventThreadReadEventTimeoutMs;

                    int result = NativeMethods.HWApiOpControlsReadEvent2Helper(handles, out signalledHandle, out evtData, timeoutMs);
                    switch (result)
                    {
                        case NativeMethods.cHWApiResultTimeout:
                            Trace.TraceInformation("HWApiOpControlsReadEvent2 timeout ({0}ms)", timeoutMs);
                            break;

                        case NativeMethods.cHWApiResultOk:
                            // The lock is taken again because subscriptions may have changed
                            // during the wait. Handlers run under this lock, so other threads
                            // block on subscribe or unsubscribe until they return.
                            lock (sEventHandlingLocker)
                            {
                                // Distinct gives each instance one callback per event; that
                                // callback then invokes all of the instance's handlers. ToList
                                // lets a handler unsubscribe on this thread without breaking the
                                // loop.
                                foreach (OpControlsBase instance in sInstances.Distinct().ToList())
                                {
                                    if (instance.Handle == signalledHandle)
                                    {
                                        instance.EventCallback(evtData);
                                    }
                                }
                            }
                            break;

                        default:
                            Trace.TraceError("HWApiOpControlsReadEvent2 failed with result {0}", result);
                            break;
                    }
                }
                catch (Exception e)
                {
                    // Exceptions are logged and the loop continues, so a failing read or handler
                    // does not end the event thread.
                    Trace.TraceError("HWApiOpControlsReadEvent2 failed with: {0}", e.Message);
                }
            }
        }
    }
}
