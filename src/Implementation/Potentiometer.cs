/*
 * Wraps a potentiometer control. Init runs the base initialization and then reads the allowed
 * range through a native info call. Position queries the native state on every read. EventCallback
 * turns matching native events into PositionChanged notifications for the handlers kept in a local
 * list. RangeMin and RangeMax stay 0 until Init succeeds.
 */
using Talteto.HWApi.Interface.OpControls;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Talteto.HWApi.Implementation
{
    internal class Potentiometer : OpControlsBase, IPotentiometer
    {
        /// <summary>
        /// Last value read by the Position getter; a failed read throws instead of returning this
        /// cached value.
        /// </summary>
        private int mPosition;
        private int mRangeMin;
        private int mRangeMax;
        /// <summary>
        /// PositionChanged subscribers in order of subscription; a handler added twice is kept
        /// twice and called twice.
        /// </summary>
        private List<PositionChangedEventHandler> mSubscribedPositionChangedEventHandler = null;

        public Potentiometer() : base(OpControlsType.Potentiometer)
        {
            mPosition = 0;
            mRangeMin = 0;
            mRangeMax = 0;
            mSubscribedPositionChangedEventHandler = new List<PositionChangedEventHandler>();
        }

        // get position
        public int Position
        {
            get
            {
                NativeMethods.HWApiOpControlsPotentiometerState opControlState = new NativeMethods.HWApiOpControlsPotentiometerState();
                // A nonzero return code means failure and is wrapped in NativeAccessException.
                int ret = NativeMethods.HWApiOpControlsReadPotentiometerHelper(Handle, ref opControlState);
                if (ret == 0)
                {
                    mPosition = opControlState.position;
                }
                else
                {
                    throw new NativeAccessException(new Exception(String.Format("HWApiOpControlsReadPotentiometer failed with {0}", ret)));
                }

                return mPosition;
            }
        }

        // the min. allowed value for position
        public int RangeMin => mRangeMin;

        // the max. allowed value for position
        public int RangeMax => mRangeMax;

        // inits the potentiometer
        public override bool Init(string name)
        {
            Trace.TraceInformation("Potentiometer init {0}", name);
            // If base initialization fails, the native range query is skipped and the range stays
            // 0..0.
            bool ret = base.Init(name);
            if (ret == false)
            {
                return false;
            }

            try
            {
                var info = new NativeMethods.HWApiOpControlsPotentiometerInfo();
                // A nonzero code and a thrown exception are both logged and reported as false
                // rather than thrown, unlike the Position getter.
                var rc = NativeMethods.HWApiOpControlsGetPotentiometerInfoHelper(Handle, ref info);
                if (rc == 0)
                {
                    mRangeMin = info.range.min;
                    mRangeMax = info.range.max;
                }
                else
                {
                    Trace.TraceError("HWApiOpControlsGetPotentiometerInfo failed with {0}", rc);
                    return false;
                }
            }
            catch (Exception err)
            {
                Trace.TraceError("HWApiOpControlsGetPotentiometerInfo failed with: {0}", err.Message);
                return false;
            }

            return (true);
        }

        // Callback a notfication has arrived. Must be implemented by dervived class.
        public override void EventCallback(NativeMethods.HWApiOpControlsReadEvent2Data evtData)
        {
            // Events for other control types are ignored; the event type is compared with this
            // control's Type as an int.
            if (evtData.type != (int)Type)
            {
                return;
            }

            // The position comes from the event payload, not from a new native read, so handlers
            // get the value and timestamp at event time.
            IPositionChangedEventArgs<int> args = new IPositionChangedEventArgs<int>
            {
                Name = Name,
                Position = evtData.potentiometerState.position,
                Timestamp = evtData.timestamp
            };

            // ToArray takes a snapshot, so a handler that subscribes or unsubscribes while being
            // called does not break the enumeration.
            foreach (var handler in mSubscribedPositionChangedEventHandler.ToArray())
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// The new modifier hides the base PositionChanged event, so subscriptions go only to this
        /// class's list.
        /// </summary>
        public new event PositionChangedEventHandler PositionChanged
        {
            add
            {
                // The list change and the registration call happen together while
                // sEventHandlingLocker is held.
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
