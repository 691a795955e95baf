/*
 * Wraps a rotary switch control. Init runs the base initialization and then reads the number of
 * positions through a native info call. Position queries the native state on every read.
 * EventCallback converts matching native events into PositionChanged notifications for the
 * handlers kept in a local list. NumPositions stays 0 until Init succeeds.
 */
using Talteto.HWApi.Interface.OpControls;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Talteto.HWApi.Implementation
{
    internal class RotarySwitch : OpControlsBase, IRotarySwitch
    {
        /// <summary>
        /// Cache of the last successful Position read; a failed read throws rather than returning
        /// it.
        /// </summary>
        private int mPosition;
        /// <summary>
        /// Number of positions reported by the native info call in Init.
        /// </summary>
        private int mNumPositions;
        /// <summary>
        /// PositionChanged subscribers in order of subscription; duplicates are kept and each one
        /// is called.
        /// </summary>
        private List<PositionChangedEventHandler> mSubscribedPositionChangedEventHandler = null;

        public RotarySwitch() : base(OpControlsType.RotarySwitch)
        {
            mNumPositions = 0;
            mPosition = 0;
            mSubscribedPositionChangedEventHandler = new List<PositionChangedEventHandler>();
        }

        // returns the current position
        public int Position
        {
            get
            {
                NativeMethods.HWApiOpControlsRotaryswitchState opControlState = new NativeMethods.HWApiOpControlsRotaryswitchState();
                // A nonzero return code means failure and is wrapped in NativeAccessException.
                int ret = NativeMethods.HWApiOpControlsReadRotaryswitchHelper(Handle, ref opControlState);
                if (ret == 0)
                {
                    mPosition = opControlState.position;
                }
                else
                {
                    throw new NativeAccessException(new Exception(String.Format("HWApiOpControlsReadRotaryswitch failed with {0}", ret)));
                }
                return mPosition;
            }
        }

        // returns the number of available positions
        public int NumPositions => mNumPositions;

        // inits the code
        public override bool Init(string name)
        {
            Trace.TraceInformation("RotarySwitch open {0}", name);
            // If base initialization fails, the native info call is skipped and NumPositions stays
            // 0.
            bool ret = base.Init(name);
            if (ret == false)
            {
                return false;
            }

            try
            {
                var info = new NativeMethods.HWApiOpControlsRotaryswitchInfo();
                // A nonzero code and a thrown exception are both logged and reported as false
                // rather than thrown, unlike the Position getter.
                var rc = NativeMethods.HWApiOpControlsGetRotaryswitchInfoHelper(Handle, ref info);
                if (rc == 0)
                {
                    mNumPositions = info.numPositions;
                }
                else
                {
                    Trace.TraceError("HWApiOpControlsGetRotaryswitchInfo failed with {0}", rc);
                    return false;
                }
            }
            catch (Exception err)
            {
                Trace.TraceError("HWApiOpControlsGetRotaryswitchInfo failed with: {0}", err.Message);
                return false;
            }

            return (true);
        }

        // Callback a notfication has arrived. Must be implemented by dervived class.
        public override void EventCallback(NativeMethods.HWApiOpControlsReadEvent2Data evtData)
        {
            // Only events whose type equals this control's Type, compared as an int, are handled.
            if (evtData.type != (int)Type)
            {
                return;
            }

            // The event payload supplies the position and timestamp, so handlers see the value at
            // event time without a new native read.
            IPositionChangedEventArgs<int> args = new IPositionChangedEventArgs<int>
            {
                Name = Name,
                Position = evtData.rotaryswitchState.position,
                Timestamp = evtData.timestamp
            };

            // The snapshot made by ToArray lets handlers subscribe or unsubscribe during dispatch
            // without breaking the loop.
            foreach (var handler in mSubscribedPositionChangedEventHandler.ToArray())
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// The new modifier hides the base event; each accessor changes the list and calls the
        /// registration method while sEventHandlingLocker is held.
        /// </summary>
        public new event PositionChangedEventHandler PositionChanged
        {
            add
            {
                lock (sEventHandlingLocker)
                {
                    mSubscribedPositionChangedEventHandler.Add(value);
                    RegisterInstanceForEvents(this);
                }
            }
            remove
            {
                lock (sEventHandlingLocker)
                {
                    // List.Remove drops only the first occurrence of a handler that was added more
                    // than once.
                    mSubscribedPositionChangedEventHandler.Remove(value);
                    UnregisterInstanceForEvents(this);
                }
            }
        }
    }
}
