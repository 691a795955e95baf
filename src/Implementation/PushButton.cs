/*
 * Wraps a push button control that may have an LED. Init runs the base initialization and then
 * asks the native layer whether an LED is fitted. State reads the position and LED state from the
 * native layer on every access, and SetLedState writes the LED through the same handle.
 * EventCallback forwards matching native events to PositionChanged subscribers. LedAvailable stays
 * false until Init succeeds, so before then State reports LedState.Unknown and SetLedState throws
 * NotEquippedException.
 */
using Talteto.HWApi.Interface.OpControls;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Talteto.HWApi.Implementation
{
    internal class PushButton : OpControlsBase, IPushButton
    {
        /// <summary>
        /// A single state object is reused by every State read, so callers all hold the same
        /// instance and each later read overwrites it.
        /// </summary>
        private PushElementStateImpl mState;
        private bool mLedAvailable;
        /// <summary>
        /// PositionChanged subscribers; duplicates are allowed and each copy is called.
        /// </summary>
        private List<PositionChangedEventHandler> mSubscribedPositionChangedEventHandler = null;

        public PushButton() : base(OpControlsType.PushButton)
        {
            mLedAvailable = false;
            mState = new PushElementStateImpl
                        {
                            Position = 0,
                            LedState = LedState.Unknown,
                        };
            mSubscribedPositionChangedEventHandler = new List<PositionChangedEventHandler>();
        }

        // get the state
        public PushElementState State
        {
            get
            {
                NativeMethods.HWApiOpControlsPushbuttonState opControlState = new NativeMethods.HWApiOpControlsPushbuttonState();
                // A nonzero return code means failure and is thrown as NativeAccessException;
                // mState is then left as it was.
                int ret = NativeMethods.HWApiOpControlsReadPushbuttonHelper(Handle, ref opControlState);
                if (ret == 0)
                {
                    mState.Position = opControlState.position;
                    // The native LED field is translated only when an LED is fitted; otherwise
                    // Unknown is reported whatever the native struct holds.
                    if (LedAvailable)
                    {
                        mState.LedState = Led.HWApiLedStateToLedState(opControlState.ledState);
                    }
                    else
                    {
                        mState.LedState = LedState.Unknown;
                    }
                }
                else
                {
                    throw new NativeAccessException(new Exception(String.Format("HWApiOpControlsReadPushbutton failed with {0}", ret)));
                }

                return mState;
            }
        }

        // sets the state of the LED if present
        // throws exception in case something went wrong
        public void SetLedState(LedState state)
        {
            // Checking LedAvailable first means a button without an LED never reaches the native
            // write and gets NotEquippedException instead.
            if (LedAvailable)
            {
                // The enum value is converted to the native integer form before it is written.
                var ledStateAsInt = Led.LedStateToHWApiLedState(state);
                int ret = NativeMethods.HWApiOpControlsWritePushbuttonLEDHelper(Handle, ledStateAsInt);
                if (ret != 0)
                {
                    throw new NativeAccessException(new Exception(String.Format("HWApiOpControlsWritePushswitchLED for {0} failed with {1}", this.Name, ret)));
                }
            }
            else
            {
                throw new NotEquippedException(new Exception("Push switch " + Name + " LED not equipped"));
            }
        }

        // if true LED is available
        public bool LedAvailable => mLedAvailable;

        // inits the code
        public override bool Init(string name)
        {
            Trace.TraceInformation("Pushbutton init {0}", name);
            // If base initialization fails, the LED query is skipped and LedAvailable stays false.
            bool ret = base.Init(name);
            if (ret == false)
            {
                return false;
            }

            try
            {
                var info = new NativeMethods.HWApiOpControlsPushbuttonInfo();
                // A nonzero code and a thrown exception are both logged and turned into a false
                // result instead of propagating.
                var rc = NativeMethods.HWApiOpControlsGetPushbuttonInfoHelper(Handle, ref info);
                if (rc == 0)
                {
                    // Only the value 1 counts as fitted; 0 or any other value leaves the LED
                    // unavailable.
                    mLedAvailable = info.ledAvailable == 1;
                }
                else
                {
                    Trace.TraceError("HWApiOpControlsGetPushbuttonInfo failed with {0}", rc);
                    return false;
                }
            }
            catch (Exception err)
            {
                Trace.TraceError("HWApiOpControlsGetPushbuttonInfo failed with: {0}", err.Message);
                return false;
            }

            return (true);
        }

        // Callback a notfication has arrived. Must be implemented by dervived class.
        public override void EventCallback(NativeMethods.HWApiOpControlsReadEvent2Data evtData)
        {
            // Events for other control types are dropped by comparing the event type with this
            // control's Type as an int.
            if (evtData.type != (int)Type)
            {
                return;
            }

            // The event payload supplies the position, so no native read happens here; the LED
            // state is not passed on to handlers.
            IPositionChangedEventArgs<int> args = new IPositionChangedEventArgs<int>
            {
                Name = Name,
                Position = evtData.pushbuttonState.position,
                Timestamp = evtData.timestamp
            };

            // Handlers run on a snapshot of the list, so subscribing or unsubscribing from inside
            // a handler is tolerated.
            foreach (var handler in mSubscribedPositionChangedEventHandler.ToArray())
            {
                handler(this, args);
            }
        }

        /// <summary>
        /// The new modifier hides the base event, and each accessor changes the list and calls the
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
                    mSubscribedPositionChangedEventHandler.Remove(value);
                    UnregisterInstanceForEvents(this);
                }
            }
        }
    }
}
