using System;
using System.Collections.Generic;
using System.Diagnostics;
using Talteto.HWApi.Interface.OpControls;

namespace Talteto.HWApi.Implementation
{
    /// <summary>
    /// "SelectorSwitch" specific OpControl type implementation
    /// 
    /// This object is intended to get access to a hardware vendor dependent selector switch or
    /// similar handheld device using Talteto hardware abstraction. As we use Talteto specific tooling
    /// the easiest way to define further device attributes is using DriverBridge "user config"
    /// Linux userland mechanism.
    /// 
    /// To make the "SelectorSwitch" object functional you need to add the following files 
    /// to your APPMeta folder:
    ///     
    /// - Linux\HwApiAppMeta\Config\37-join-setup.sh
    /// - Linux\HwApiAppMeta\Config\bin\joinsetup
    /// - Linux\HwApiAppMeta\Config\joinconf.d\D1-Selectorswitch.jconf
    /// 
    /// and activate them.
    /// 
    /// Legacy (before 2021-06) CP200x based variant. Works with SelectorSwitch device from 
    /// Schmersal SBK 31S-SQ 2T-L2 AS-2496084 or Pepperl+Fuchs KFU8-HT-1UD.1.2.1
    /// 
    ///     - Linux/HwApiAppMeta/Config/joinconf.d/D1-Selectorswitch.jconf" 
    /// 
    /// New (from 2021-06) FT260 based variant. Intended to work with Pepperl+Fuchs KFU8-HT-1UD.1.4.1
    /// 
    ///     - Linux/HwApiAppMeta/Config/joinconf.d/D1-Selectorswitch-FT260.jconf
    /// </summary>
    /// 
    internal class SelectorSwitch : OpControlsBase, ISelectorSwitch
    {
        // private fields according to Info parameter
        private int mPosition;
        /// <summary>
        /// Set only by Init and reported by NumPositions.
        /// </summary>
        private int mNumPositions;

        // object specific event list
        private List<PositionChangedEventHandler> mSubscribedPositionChangedEventHandler;

        /// <summary>
        /// NumPositions reports 0 until Init succeeds.
        /// </summary>
        public SelectorSwitch()
            : base(OpControlsType.SelectorSwitch)
        {
            mNumPositions = 0;
            mPosition = 0;
            mSubscribedPositionChangedEventHandler = new List<PositionChangedEventHandler>();
        }

        /// <summary>
        /// Get position (synchronous)
        /// </summary>
        public int Position
        {
            get
            {
                NativeMethods.HWApiOpControlsSelectorswitchState state = new NativeMethods.HWApiOpControlsSelectorswitchState();
                int Result = NativeMethods.HWApiOpControlsReadSelectorswitchHelper(Handle, ref state);
                // mPosition changes only on success. A failed read throws and keeps the last
                // cached value.
                if (Result == 0)
                {
                    mPosition = state.position;
                }
                else
                {
                    throw new NativeAccessException(new Exception(
                        string.Format("HWApiOpControlsReadSelectorswitch failed with {0}", Result)));
                }

                return mPosition;
            }
        }

        /// <summary>
        /// Get number of positions
        /// </summary>
        public int NumPositions
        {
            get
            {
                return mNumPositions;
            }
        }

        /// <summary>
        /// Initialization from OpControlsBase, reads the number of positions
        /// </summary>
        public override bool Init(string name)
        {
            Trace.TraceInformation("SelectorSwitch open {0}", name);

            // The info query runs only after base initialisation succeeded. Any failure here makes
            // Init return false, and no exception escapes.
            if (!base.Init(name))
            {
                return false;
            }

            try
            {
                NativeMethods.HWApiOpControlsSelectorswitchInfo info = new NativeMethods.HWApiOpControlsSelectorswitchInfo();
                int Result = NativeMethods.HWApiOpControlsGetSelectorswitchInfoHelper(Handle, ref info);
                if (Result == 0)
                {
                    // numPositions is stored as reported, with no range check.
                    mNumPositions = info.numPositions;
                }
                else
                {
                    Trace.TraceError("HWApiOpControlsGetSelectorswitchInfo failed with {0}", Result);
                    return false;
                }
            }
            catch (Exception e)
            {
                Trace.TraceError("HWApiOpControlsGetSelectorswitchInfo failed with: {0}", e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// For internal use only. This function is used by the device event handling to call back
        /// the object specific event handlers and inform subscribed listeners about new events
        /// </summary>

        public override void EventCallback(NativeMethods.HWApiOpControlsReadEvent2Data evtData)
        {
            // ignore events not from our kind
            if (evtData.type != (int)this.Type) return;

            // fire position changed event
            IPositionChangedEventArgs<int> args = new IPositionChangedEventArgs<int>()
            {
                Name = Name,
                Position = evtData.selectorswitchState.position,
                Timestamp = evtData.timestamp
            };

            // send event to all subscribers
            foreach (PositionChangedEventHandler handler in mSubscribedPositionChangedEventHandler.ToArray())
            {
                // Handlers run on a snapshot taken before delivery, so they may unsubscribe during
                // the loop. An exception from one handler skips the rest and reaches the caller of
                // EventCallback.
                handler.Invoke(this, args);
            }
        }

        /// <summary>
        /// Event listener subscription management
        /// </summary>
        public event PositionChangedEventHandler PositionChanged
        {
            add
            {
                lock (sEventHandlingLocker)
                {
                    mSubscribedPositionChangedEventHandler.Add(value);
                    // The instance is registered on every subscription, under the same lock that
                    // guards the list.
                    RegisterInstanceForEvents(this);
                }
            }

            remove
            {
                lock (sEventHandlingLocker)
                {
                    mSubscribedPositionChangedEventHandler.Remove(value);
                    // Unregistration runs on every removal, including when other handlers remain
                    // or the handler was never subscribed.
                    UnregisterInstanceForEvents(this);
                }
            }
        }

    } // end of SelectorSwitch class
}
