/*
 * Exposes a native hardware API's operator controls as managed objects: a buzzer, an emergency
 * stop, an enabling switch, handwheels, a joystick, a keyboard, a key switch and indexed LEDs.
 * Every control except Led derives from OpControlsBase, which supplies Handle, Name, Type, Init
 * and the event registration helpers; the constructor passes the control's type to that base.
 * Init(name) must run the base Init first, then query a native info struct to size caches such as
 * axis ranges or key codes. State getters make a native read on each access, cache the result and
 * throw NativeAccessException on any nonzero status. Native events arrive through EventCallback,
 * which drops events of other control types, builds an args object and calls a snapshot of the
 * subscriber list; subscription changes happen under sEventHandlingLocker and also register or
 * unregister the instance.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Talteto.HWApi.Implementation
{
    /// <summary>
    /// Buzzer variant whose extra Beep overload also sends a frequency; the one-argument Beep,
    /// Handle and Name come from Buzzer and its base.
    /// </summary>
    internal class Buzzer2 : Buzzer, Interface.OpControls.IBuzzer2
    {
        /// <summary>
        /// Chains to Buzzer's constructor, so the control type given to the base stays Buzzer.
        /// </summary>
        public Buzzer2() :
            base()
        { }

        /// <summary>
        /// Fills the second-version buzzer struct and writes it in one native call; length and freq
        /// reach the native side unchanged, with no range check here.
        /// </summary>
        public void Beep(int length, int freq)
        {
            // A new struct is built on every call, so no values carry over from a previous beep.
            NativeMethods.HWApiOpControlsBuzzerState2 buzzerState;
            buzzerState = new NativeMethods.HWApiOpControlsBuzzerState2();
            buzzerState.length = length;
            buzzerState.freq = freq;
            
            // Handle is the native handle kept by OpControlsBase, so the buzzer must have gone
            // through base initialisation before this call can address it.
            int status = NativeMethods.HWApiOpControlsWriteBuzzer2Helper(Handle, buzzerState);
            
            // Only status 0 counts as success; any other value, negative or positive, becomes an
            // exception.
            if (status != 0)
            {
                // The message carries the control's Name and the raw status, wrapped in a plain
                // Exception inside NativeAccessException.
                throw new NativeAccessException(new Exception(string.Format("HWApiOpControlsWriteBuzzer2 {0} failed with {1}", Name, status)));
            }
        }
    }

    /// <summary>
    /// Write-only control: it has no readable state, no Init override and no event subscription.
    /// </summary>
    internal class Buzzer : OpControlsBase, Interface.OpControls.IBuzzer
    {
        /// <summary>
        /// Passes the Buzzer control type to OpControlsBase, which exposes it as Type.
        /// </summary>
        public Buzzer() :
            base(Interface.OpControls.OpControlsType.Buzzer)
        { }

        /// <summary>
        /// Writes a single length value to the native buzzer; a nonzero status throws
        /// NativeAccessException carrying the Name and the status.
        /// </summary>
        public void Beep(int length)
        {
             NativeMethods.HWApiOpControlsBuzzerState buzzerState = new NativeMethods.HWApiOpControlsBuzzerState();
            buzzerState.length = length;

            // The struct is passed by value, unlike the reads elsewhere in this file, which pass
            // theirs by ref so native code can fill them.
            int status = NativeMethods.HWApiOpControlsWriteBuzzerHelper(Handle,buzzerState);
             
             if (status != 0)
             {
                 throw new NativeAccessException(new Exception(string.Format("HWApiOpControlsWriteBuzzer {0} failed with {1}", Name, status)));
             }
        }
    }

    /// <summary>
    /// Emergency stop with two states; State makes a fresh native read each time, and native events
    /// are forwarded to StateChanged subscribers.
    /// </summary>
    internal class EmergencyStop : OpControlsBase, Interface.OpControls.IEmergencyStop
    {
        /// <summary>
        /// Last state read through the State getter; events do not update it.
        /// </summary>
        private Interface.OpControls.EmergencyStopState mState;
        /// <summary>
        /// Subscribers for StateChanged. The event has explicit add and remove accessors so that
        /// each subscription can also register this instance with the base's event dispatch.
        /// </summary>
        private List<Interface.OpControls.EmergencyStopStateChangedEventHandler> mSubscribedStateChangedEventHandler;

        public EmergencyStop() :
            base(Interface.OpControls.OpControlsType.EmergencyStop)
        {
            // The getter overwrites mState or throws before returning it, so this Ok value is
            // never handed to a caller without a successful read.
            mState = Interface.OpControls.EmergencyStopState.Ok;
            mSubscribedStateChangedEventHandler = new List<Interface.OpControls.EmergencyStopStateChangedEventHandler>();
        }

        /// <inheritdoc /> 
        public Interface.OpControls.EmergencyStopState State
        {
            // Each access costs one native read. On failure the exception propagates and the
            // cached mState is left as it was.
            get
            {
                NativeMethods.HWApiOpControlsEmergencystopState emergencyStopState = new NativeMethods.HWApiOpControlsEmergencystopState();

                // The struct goes by ref so the native helper can fill in position.
                int status = NativeMethods.HWApiOpControlsReadEmergencystopHelper(Handle, ref emergencyStopState);
                // On success the raw position is mapped; an unknown value throws
                // InvalidValueException from the mapping and leaves mState unchanged.
                if (status == 0)
                {
                    // update state from hwapi state
                    mState = HWApiStateToEmergencyStopState(emergencyStopState.position);
                }
                else
                {
                    // This message has no control name, only the status code.
                    throw new NativeAccessException(new Exception(string.Format("HWApiOpControlsReadEmergencyStop failed with {0}", status)));
                }

                // Returns the value just read, not an older cached one.
                return mState;
            }
        }

        /// <summary>
        /// Receives native event records; the type field decides whether the record belongs to this
        /// control kind.
        /// </summary>
        public override void EventCallback(NativeMethods.HWApiOpControlsReadEvent2Data evtData)
        {
            // For example, an enabling-switch event reaching this object returns here without
            // touching any handler.
            if (evtData.type != (int)Type) return;  // not our type of OpControls

            // A new args object is built for each event, so a handler may keep it after the call
            // without it changing.
            Interface.OpControls.IPositionChangedEventArgs<Interface.OpControls.EmergencyStopState> args = new Interface.OpControls.IPositionChangedEventArgs<Interface.OpControls.EmergencyStopState>();
            args.Name = Name;
            // The mapping throws InvalidValueException for an unknown position before any handler
            // is called.
            args.Position = HWApiStateToEmergencyStopState(evtData.emergencystopState.position);
            args.Timestamp = evtData.timestamp;

            // execute all subscribed event handlers
            foreach (Interface.OpControls.EmergencyStopStateChangedEventHandler h in mSubscribedStateChangedEventHandler.ToArray())
            {
                // Iterating a ToArray copy lets a handler subscribe or unsubscribe during dispatch
                // without changing the list being enumerated. There is no try/catch, so an
                // exception from one handler skips the ones after it and leaves EventCallback.
                h(this, args);
            }


        }

        /// <inheritdoc /> 
        public event Interface.OpControls.EmergencyStopStateChangedEventHandler StateChanged
        {
            // Subscription goes through the base's sEventHandlingLocker, so adds and removes are
            // serialised against other callers of that lock.
            add
            {
                lock (sEventHandlingLocker)
                {
                    mSubscribedStateChangedEventHandler.Add(value);
                    // Called on every add, including when the list already held handlers; a
                    // handler added twice is stored twice and called twice.
                    RegisterInstanceForEvents(this);
                }

            }
            // List.Remove drops only the first matching entry and does nothing if the handler is
            // absent.
            remove
            {
                lock (sEventHandlingLocker)
                {
                    mSubscribedStateChangedEventHandler.Remove(value);
                    // Called on every remove, whether or not the handler was found or other
                    // handlers remain.
                    UnregisterInstanceForEvents(this);
                }
            }
        }

        /// <summary>
        /// Static mapping from the native position constant to the managed enum; only the two named
        /// constants are accepted.
        /// </summary>
        private static Interface.OpControls.EmergencyStopState HWApiStateToEmergencyStopState(int hwapiEmergencyStopState)
        {
            switch (hwapiEmergencyStopState)
            {
                case NativeMethods.cHWApiOpControlsEmergencystopPositionOk:
                    return Interface.OpControls.EmergencyStopState.Ok;
                case NativeMethods.cHWApiOpControlsEmergencystopPositionAlarm:
                    return Interface.OpControls.EmergencyStopState.Alarm;
                default:
                    // Any other native value throws rather than being guessed, so both State and
                    // EventCallback fail loudly on an unexpected position.
                    throw new InvalidValueException(new Exception(string.Format("Invalid hwapi value {0} at emergency stop", hwapiEmergencyStopState)));
            }
        }
    }

    /// <summary>
    /// Enabling switch with three positions, built the same way as EmergencyStop: a per-access
    /// native read, a cached last state and StateChanged event dispatch.
    /// </summary>
    internal class EnablingSwitch : OpControlsBase, Interface.OpControls.IEnablingSwitch
    {
        /// <summary>
        /// Last position read through State; EventCallback does not write it.
        /// </summary>
        private Interface.OpControls.EnablingSwitchState mState;
        /// <summary>
        /// StateChanged subscribers, filled through the locked add accessor.
        /// </summary>
        private List<Interface.OpControls.EnablingSwitchStateChangedEventHandler> mSubscribedStateChangedEventHandler;

        public EnablingSwitch() :
            base(Interface.OpControls.OpControlsType.EnablingSwitch)
        {
            // Neutral is the placeholder before any read; the getter replaces it or throws, so
            // callers never receive it unread.
            mState = Interface.OpControls.EnablingSwitchState.Neutral;
            mSubscribedStateChangedEventHandler = new List<Interface.OpControls.EnablingSwitchStateChangedEventHandler>();
        }

        /// <inheritdoc /> 
        public Interface.OpControls.EnablingSwitchState State
        {
            // Reads the switch natively on each access. Any nonzero status throws
            // NativeAccessException, and the cache keeps its previous value.
            get
            {
                NativeMethods.HWApiOpControlsEnablingswitchState enablingSwitchState = new NativeMethods.HWApiOpControlsEnablingswitchState();

                // The struct goes by ref so the native helper can write position into it.
                int status = NativeMethods.HWApiOpControlsReadEnablingswitchHelper(Handle, ref enablingSwitchState);
                if (status == 0)
                {
                    // update state from hwapi state
                    mState = HWApiStateToEnablingSwitchState(enablingSwitchState.position);
                }
                else
                {
                    // Failure text contains only the status, not the switch name.
                    throw new NativeAccessException(new Exception(string.Format("HWApiOpControlsReadEnablingswitch failed with {0}", status)));
                }

                // Returns the freshly mapped position.
                return mState;
            }
        }

        /// <summary>
        /// Ignores events for other control types, then maps the event's enabling-switch position
        /// and calls each subscriber.
        /// </summary>
        public override void EventCallback(NativeMethods.HWApiOpControlsReadEvent2Data evtData)
        {
            if (evtData.type != (int)Type) return;  // not our type of OpControls

            Interface.OpControls.IPositionChangedEventArgs<Interface.OpControls.EnablingSwitchState> args = new Interface.OpControls.IPositionChangedEventArgs<Interface.OpControls.EnablingSwitchState>();
            args.Name = Name;
            // An unknown native position throws InvalidValueException here, before any subscriber
            // runs.
            args.Position = HWApiStateToEnablingSwitchState(evtData.enablingswitchState.position);
            args.Timestamp = evtData.timestamp;

            // execute all subscribed event handlers
            foreach (Interface.OpControls.EnablingSwitchStateChangedEventHandler h in mSubscribedStateChangedEventHandler.ToArray())
            {
                // Handlers run on a snapshot array; an exception from one stops the rest.
                h(this, args);
            }


        }

        /// <inheritdoc /> 
        public event Interface.OpControls.EnablingSwitchStateChangedEventHandler StateChanged
        {
            // Adds the handler and registers the instance under the shared lock.
            add
            {
                lock (sEventHandlingLocker)
                {
                    mSubscribedStateChangedEventHandler.Add(value);
                    RegisterInstanceForEvents(this);
                }

            }
            // Removes the handler and unregisters the instance under the same lock.
            remove
            {
                lock (sEventHandlingLocker)
                {
                    mSubscribedStateChangedEventHandler.Remove(value);
                    UnregisterInstanceForEvents(this);
                }
            }
        }

        /// <summary>
        /// Maps the three native enabling-switch constants; for example, the panic constant gives
        /// EnablingSwitchState.Panic, and any other value throws InvalidValueException.
        /// </summary>
        private static Interface.OpControls.EnablingSwitchState HWApiStateToEnablingSwitchState(int hwapiEnablingSwitchState)
        {
            switch (hwapiEnablingSwitchState)
            {
                case NativeMethods.cHWApiOpControlsEnablingSwitchPositionNeutral:
                    return Interface.OpControls.EnablingSwitchState.Neutral;
                case NativeMethods.cHWApiOpControlsEnablingSwitchPositionEnable:
                    return Interface.OpControls.EnablingSwitchState.Enable;
                case NativeMethods.cHWApiOpControlsEnablingSwitchPositionPanic:
                    return Interface.OpControls.EnablingSwitchState.Panic;
                default:
                    throw new InvalidValueException(new Exception(string.Format("Invalid hwapi value {0} at enabling switch", hwapiEnablingSwitchState)));
            }
        }
    }

    /// <summary>
    /// Handwheel with an optional pushbutton. It reuses Handwheel's protected wheel-handler list
    /// and adds its own pushbutton event.
    /// </summary>
    internal class Handwheel2 : Handwheel, Interface.OpControls.IHandwheel2
    {
        /// <summary>
        /// False until Init reads the second info struct successfully; it controls whether State
        /// reports the native pushbutton value.
        /// </summary>
        private bool mPushbuttonAvailable;
        /// <summary>
        /// One state object is reused: every State read updates it in place and returns the same
        /// reference, so a caller holding it sees later reads.
        /// </summary>
        private HandwheelState2Impl mState;
        /// <summary>
        /// Subscribers for PushbuttonPositionChanged, kept apart from the wheel-position
        /// subscribers held in the base class.
        /// </summary>
        private List<Interface.OpControls.PositionChangedEventHandler> mSubscribedPushbuttonPositionChangedEventHandler;

        public Handwheel2() :
            base()
        {
            // Both positions start at 0, and the flag stays false until Init proves a pushbutton
            // exists.
            mPushbuttonAvailable = false;
            mState = new HandwheelState2Impl();
            mState.Position = 0;
            mState.PushbuttonPosition = 0;
            mSubscribedPushbuttonPositionChangedEventHandler = new List<Interface.OpControls.PositionChangedEventHandler>();
        }

        /// <inheritdoc /> 
        public bool PushbuttonAvailable
        {
            get
            {
                // Returns the flag cached by Init; it makes no native call.
                return mPushbuttonAvailable;
            }
        }

        /// <inheritdoc /> 
        public Interface.OpControls.HandwheelState2 State
        {
            // Reads the wheel and pushbutton together with the second-version read call.
            get
            {
                NativeMethods.HWApiOpControlsHandwheelState2 handwheelState = new NativeMethods.HWApiOpControlsHandwheelState2();

                // The struct goes by ref so the native helper can fill it.
                int status = NativeMethods.HWApiOpControlsReadHandwheel2Helper(Handle, ref handwheelState);
                if (status == 0)
                {
                    mState.Position = handwheelState.position;
                    // Without a pushbutton the native pushbuttonPosition field is ignored and 0 is
                    // reported, so callers see a stable 0 instead of whatever the struct holds.
                    if (mPushbuttonAvailable)
                    {
                        mState.PushbuttonPosition = handwheelState.pushbuttonPosition;
                    }
                    else
                    {
                        // Forced to 0 even if the native struct held another value.
                        mState.PushbuttonPosition = 0;
                    }
                }
                else
                {
                    throw new NativeAccessException(new Exception(string.Format("HWApiOpControlsReadHandwheel2 failed with {0}", status)));
                }

                // Returns the shared mState instance described at its declaration.
                return mState;
            }
        }

        /// <summary>
        /// Writes a wheel position through the first-version write call, as the inherited Position
        /// setter does; it does not touch mState.
        /// </summary>
        public void SetPosition(int position)
        {
            NativeMethods.HWApiOpControlsHandwheelState handwheelState;
            handwheelState = new NativeMethods.HWApiOpControlsHandwheelState();
            handwheelState.position = position;
            
            // A nonzero status throws, and the message includes the requested position.
            int status = NativeMethods.HWApiOpControlsWriteHandwheelHelper(Handle,handwheelState);
            
            if (status != 0)
            {
                throw new NativeAccessException(new Exception(string.Format("HWApiOpControlsWriteHandwheel position {0} failed with {1}", position, status)));
            }
        }

        /// <summary>
        /// Calls base.Init first, which for this class is Handwheel.Init and reads the notch count;
        /// only then does it query the second info struct. Failures return false instead of
        /// throwing.
        /// </summary>
        public override bool Init(string name)
        {
            Trace.TraceInformation("Handwheel2 init {0}",name);

            // init superclass 
            if (!base.Init(name)) return false;

            // get pushbutton availability
            try
            {
                NativeMethods.HWApiOpControlsHandwheelInfo2 handwheelInfo;
                handwheelInfo = new NativeMethods.HWApiOpControlsHandwheelInfo2();

                // The info struct goes by ref; pushbuttonAvailable comes back as a number, and any
                // nonzero value means a pushbutton is present.
                int status = NativeMethods.HWApiOpControlsGetHandwheelInfo2Helper(Handle, ref handwheelInfo);
                // Only on status 0 is the flag stored; otherwise it stays false and Init reports
                // failure.
                if (status == 0)
                {
                    // store pushbuttonavailable flag
                    this.mPushbuttonAvailable = handwheelInfo.pushbuttonAvailable != 0;
                }
                else
                {
                    Trace.TraceError("HWApiOpControlsGetHandwheelInfo2 failed with {0}", status);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the info call are caught and traced by message only, and Init
                // returns false.
                Trace.TraceError("HWApiOpControlsGetHandwheelInfo2 failed with: {0}", ex.Message);
                return false;
            }
            // Reached only when both the base Init and the info2 query succeeded.
            return true;
        }

        /// <summary>
        /// Replaces Handwheel's dispatch because second-version events carry a source bit mask in
        /// handwheelEventState. Each bit is tested separately, so one event with both bits set
        /// calls the wheel subscribers first and then the pushbutton subscribers.
        /// </summary>
        public override void EventCallback(NativeMethods.HWApiOpControlsReadEvent2Data evtData)
        {
            // Events of other control types end here.
            if (evtData.type != (int)Type) return;  // not our type of OpControls

            // handwheel position changed
            if ((evtData.handwheelEventState.source & NativeMethods.cHWApiEventSourceFlagHandwheel) != 0)
            {
                // Wheel-movement branch; its position comes straight from the event record.
                Interface.OpControls.IPositionChangedEventArgs<int> args = new Interface.OpControls.IPositionChangedEventArgs<int>();
                args.Name = Name;
                args.Position = evtData.handwheelEventState.position;
                args.Timestamp = evtData.timestamp;

                // execute all subscribed event handlers
                foreach (Interface.OpControls.PositionChangedEventHandler h in mSubscribedPositionChangedEventHandler.ToArray())
                {
                    // Uses the base class's protected list, so subscribers added through
                    // Handwheel.PositionChanged receive these events.
                    h(this, args);
                }
            }
            // push button position changed
            if ((evtData.handwheelEventState.source & NativeMethods.cHWApiEventSourceFlagPushbutton) != 0)
            {
                // Pushbutton branch, run independently of the wheel branch above.
                Interface.OpControls.IPositionChangedEventArgs<int> args = new Interface.OpControls.IPositionChangedEventArgs<int>();
                args.Name = Name;
                // Reading State here makes a synchronous native read inside the event path. A read
                // failure throws NativeAccessException out of EventCallback, the read also
                // refreshes the shared mState, and without a pushbutton the value is 0.
                args.Position = State.PushbuttonPosition;   // the event holds the wheel position only
                args.Timestamp = evtData.timestamp;

                // execute all push button of subscribed event handlers
                foreach (Interface.OpControls.PositionChangedEventHandler h in mSubscribedPushbuttonPositionChangedEventHandler.ToArray())
                {
                    // Only subscribers to PushbuttonPositionChanged are called, on a snapshot
                    // array.
                    h(this, args);
                }
            }

        }

        /// <inheritdoc /> 
        public event Interface.OpControls.PositionChangedEventHandler PushbuttonPositionChanged
        {
            // Adding a pushbutton handler also registers the instance, just like adding a wheel
            // handler.
            add
            {
                lock (sEventHandlingLocker)
                {
                    mSubscribedPushbuttonPositionChangedEventHandler.Add(value);
                    RegisterInstanceForEvents(this);
                }

            }
            // Removes the pushbutton handler and unregisters the instance under the shared lock.
            remove
            {
                lock (sEventHandlingLocker)
                {
                    mSubscribedPushbuttonPositionChangedEventHandler.Remove(value);
                    UnregisterInstanceForEvents(this);
                }
            }
        }
    }  

    /// <summary>
    /// Basic handwheel: a readable and writable position, a notch count from Init, and
    /// PositionChanged events.
    /// </summary>
    internal class Handwheel : OpControlsBase, Interface.OpControls.IHandwheel
    {
        /// <summary>
        /// Last position read through the getter; the setter does not update it.
        /// </summary>
        private int mPosition;
        /// <summary>
        /// Zero until Init reads the info struct successfully.
        /// </summary>
        private int mNumNotches;
        /// <summary>
        /// Protected so that Handwheel2's EventCallback can dispatch wheel events to the same
        /// subscribers.
        /// </summary>
        protected List<Interface.OpControls.PositionChangedEventHandler> mSubscribedPositionChangedEventHandler;

        public Handwheel() :
            base(Interface.OpControls.OpControlsType.Handwheel)
        {
            mNumNotches = 0;
            mPosition = 0;
            mSubscribedPositionChangedEventHandler = new List<Interface.OpControls.PositionChangedEventHandler>();
        }

        /// <inheritdoc /> 
        public int Position
        {
            // Reads the wheel on each access; on failure it throws and the cached value stays as
            // it was.
            get
            {
                NativeMethods.HWApiOpControlsHandwheelState handwheelState = new NativeMethods.HWApiOpControlsHandwheelState();

                int status = NativeMethods.HWApiOpControlsReadHandwheelHelper(Handle, ref handwheelState);
                if (status == 0)
                {
                    // The cache is updated only after a successful read.
                    mPosition = handwheelState.position;
                }
                else
                {
                    throw new NativeAccessException(new Exception(string.Format("HWApiOpControlsReadHandwheel failed with {0}", status)));
                }

                // Returns the position just read.
                return mPosition;
            }
            // Writes the requested position natively; the next get reads the device again instead
            // of returning this value.
            set
            {
                NativeMethods.HWApiOpControlsHandwheelState handwheelState;
                handwheelState = new NativeMethods.HWApiOpControlsHandwheelState();
                handwheelState.position = value;

                // The struct goes by value to the write helper; a nonzero status throws with the
                // requested value in the message.
                int status = NativeMethods.HWApiOpControlsWriteHandwheelHelper(Handle,handwheelState);

                if (status != 0)
                {
                    throw new NativeAccessException(new Exception(string.Format("HWApiOpControlsWriteHandwheel position {0} failed with {1}", value, status)));
                }
            }
        }

        /// <inheritdoc /> 
        public int NumNotches
        {
            // Returns the count cached by Init, or 0 if Init has not succeeded.
            get
            {
                return mNumNotches;
            }
        }

        /// <summary>
        /// Base initialisation runs first; then the notch count is read. Returns false, with a
        /// trace, if either step fails or anything throws.
        /// </summary>
        public override bool Init(string name)
        {
            Trace.TraceInformation("Handwheel init {0}",name);

            // init superclass 
            if (!base.Init(name)) return false;

            // get number of notches
            try
            {
                NativeMethods.HWApiOpControlsHandwheelInfo handwheelInfo;
                handwheelInfo = new NativeMethods.HWApiOpControlsHandwheelInfo();

                // The info struct goes by ref so the native helper can fill numNotches.
                int status = NativeMethods.HWApiOpControlsGetHandwheelInfoHelper(Handle, ref handwheelInfo);
                if (status == 0)
                {
                    // Cast to int for the public NumNotches property.
                    this.mNumNotches = (int)handwheelInfo.numNotches;
                }
                else
                {
                    Trace.TraceError("HWApiOpControlsGetHandwheelInfo failed with {0}", status);
                    // On a nonzero status the notch count stays 0 and Init reports failure.
                    return false;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("HWApiOpControlsGetHandwheelInfo failed with: {0}", ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// First-version dispatch: filters by type and forwards handwheelState.position from the
        /// event to every subscriber.
        /// </summary>
        public override void EventCallback(NativeMethods.HWApiOpControlsReadEvent2Data evtData)
        {
            if (evtData.type != (int)Type) return;  // not our type of OpControls

            Interface.OpControls.IPositionChangedEventArgs<int> args = new Interface.OpControls.IPositionChangedEventArgs<int>();
            args.Name = Name;
            // The position comes from the event record itself, so no native read happens during
            // dispatch.
            args.Position = evtData.handwheelState.position;
            args.Timestamp = evtData.timestamp;

            // execute all subscribed event handlers
            foreach (Interface.OpControls.PositionChangedEventHandler h in mSubscribedPositionChangedEventHandler.ToArray())
            {
                // Snapshot dispatch; an exception from a handler skips the rest.
                h(this, args);
            }
        }
        
        /// <inheritdoc /> 
        public event Interface.OpControls.PositionChangedEventHandler PositionChanged
        {
            // Adds the handler and registers the instance while holding the shared lock.
            add
            {
                lock (sEventHandlingLocker)
                {
                    mSubscribedPositionChangedEventHandler.Add(value);
                    RegisterInstanceForEvents(this);
                }

            }
            // Removes the handler and unregisters the instance while holding the shared lock.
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

    /// <summary>
    /// Mutable pair of axis limits, filled by Joystick.Init and handed out through the
    /// JoystickRange interface.
    /// </summary>
    internal class JoystickRangeImpl : Interface.OpControls.JoystickRange
    {
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
    }

    /// <summary>
    /// Multi-axis joystick whose axis count and per-axis ranges come from Init; Axes makes a native
    /// read and updates a cached array in place.
    /// </summary>
    internal class Joystick : OpControlsBase, Interface.OpControls.IJoystick
    {
        /// <summary>
        /// Null before Init; after it, an array of NumAxes entries that Axes overwrites and returns
        /// on every read.
        /// </summary>
        private int[] mAxes;
        private int mNumAxes;
        /// <summary>
        /// One range per axis, allocated in Init; null before that.
        /// </summary>
        private JoystickRangeImpl[] mRanges;
        private List<Interface.OpControls.JoystickStateChangedEventHandler> mSubscribedStateChangedEventHandler;

        public Joystick() :
            base(Interface.OpControls.OpControlsType.Joystick)
        {
            mNumAxes = 0;
            mAxes = null;
            mRanges = null;
            mSubscribedStateChangedEventHandler = new List<Interface.OpControls.JoystickStateChangedEventHandler>();
        }

        /// <inheritdoc /> 
        public int[] Axes
        {
            // Reads every axis in one native call and copies the values into the cached array.
            get
            {
                NativeMethods.HWApiOpControlsJoystickState joystickState = new NativeMethods.HWApiOpControlsJoystickState();

                // The state struct goes by ref; its axes field is indexed per axis below.
                int status = NativeMethods.HWApiOpControlsReadJoystickHelper(Handle, ref joystickState);
                if (status == 0)
                {
                    // update cached state with hwapi state
                    for (int axis = 0; (axis < mAxes.Length) && (axis < 6); axis++)
                    {
                        // The copy stops at the smaller of the array length and 6. For example,
                        // with 8 axes, indices 6 and 7 are never written and stay 0.
                        mAxes[axis] = joystickState.axes[axis];
                    }
                }
                else
                {
                    throw new NativeAccessException(new Exception(string.Format("HWApiOpControlsReadJoystick failed with {0}", status)));
                }
                // Returns the internal array itself, so callers share it and see it change on the
                // next read.
                return mAxes;
            }
        }

        /// <inheritdoc /> 
        public int NumAxes
        {
            // Cached by Init; 0 before that.
            get
            {
                return mNumAxes;
            }
        }

        /// <inheritdoc /> 
        public Interface.OpControls.JoystickRange[] Ranges
        {
            // Returns the internal JoystickRangeImpl array typed as the interface array, with no
            // copy, so the objects inside are the live range entries.
            get
            {
                Interface.OpControls.JoystickRange[] ranges = mRanges;
                return ranges;
            }
        }

        /// <summary>
        /// Base initialisation first; then the joystick info sizes the ranges and the axes cache.
        /// Returns false, with a trace, on any failure.
        /// </summary>
        public override bool Init(string name)
        {
            Trace.TraceInformation("Joystick init {0}",name);

            // init superclass 
            if (!base.Init(name)) return false;

            // Any exception while querying or copying the info is traced and turned into a false
            // return.
            try
            {
                NativeMethods.HWApiOpControlsJoystickInfo joystickInfo;
                joystickInfo = new NativeMethods.HWApiOpControlsJoystickInfo();

                // The info struct goes by ref so the native helper can fill numAxes and the
                // per-axis limits.
                int status = NativeMethods.HWApiOpControlsGetJoystickInfoHelper(Handle, ref joystickInfo);
                if (status == 0)
                {
                    // The axis count is taken as reported, with no clamp, and sizes both arrays
                    // below.
                    this.mNumAxes = joystickInfo.numAxes;
                    // Every axis gets a range object, so Ranges never holds null entries after a
                    // successful Init.
                    this.mRanges = new JoystickRangeImpl[mNumAxes];
                    for(int i = 0; i < mNumAxes; i++)
                    {
                        mRanges[i] = new JoystickRangeImpl();
                        // Limits are copied only for indices below
                        // cHWApiOpControlsMaxJoystickAxes; an axis beyond that keeps MinValue and
                        // MaxValue at 0.
                        if (i < NativeMethods.cHWApiOpControlsMaxJoystickAxes)
                        {
                            mRanges[i].MinValue = joystickInfo.opcontrolsInfo[i].min;
                            mRanges[i].MaxValue = joystickInfo.opcontrolsInfo[i].max;
                        }
                    }
                    // The axes cache starts as all zeros until the first Axes read.
                    this.mAxes = new int[mNumAxes];
                }
                else
                {
                    Trace.TraceError("HWApiOpControlsGetJoystickInfo failed with {0}", status);
                    // On a nonzero status mAxes and mRanges stay null and Init reports failure.
                    return false;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("HWApiOpControlsGetJoystickInfo failed with: {0}", ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Event dispatch for joystick movement; axis values come from the event record, not from a
        /// native read.
        /// </summary>
        public override void EventCallback(NativeMethods.HWApiOpControlsReadEvent2Data evtData)
        {
            if (evtData.type != (int)Type) return;  // not our type of OpControls

            Interface.OpControls.IPositionChangedEventArgs<int[]> args = new Interface.OpControls.IPositionChangedEventArgs<int[]>();
            args.Name = Name;
            // Always builds a new six-element array from the six named event fields, whatever
            // NumAxes says.
            args.Position = new int[] {    evtData.joystickState.axis0,evtData.joystickState.axis1,evtData.joystickState.axis2
                                    ,evtData.joystickState.axis3,evtData.joystickState.axis4,evtData.joystickState.axis5 };
            args.Timestamp = evtData.timestamp;

            // execute all subscribed event handlers
            foreach (Interface.OpControls.JoystickStateChangedEventHandler h in mSubscribedStateChangedEventHandler.ToArray())
            {
                // Snapshot dispatch; a throwing handler stops the rest.
                h(this, args);
            }
        }

        /// <inheritdoc /> 
        public event Interface.OpControls.JoystickStateChangedEventHandler StateChanged
        {
            // Adds the handler and registers the instance under the shared lock.
            add
            {
                lock (sEventHandlingLocker)
                {
                    mSubscribedStateChangedEventHandler.Add(value);
                    RegisterInstanceForEvents(this);
                }

            }
            remove
            {
                lock (sEventHandlingLocker)
                {
                    mSubscribedStateChangedEventHandler.Remove(value);
                    UnregisterInstanceForEvents(this);
                }
            }
        }        
    }

    /// <summary>
    /// Keyboard whose key count and key codes come from Init. Keys decodes a native bit mask into
    /// per-key pressed or released states, and KeyEvent forwards native key events.
    /// </summary>
    internal class Keyboard : OpControlsBase, Interface.OpControls.IKeyboard
    {
        /// <summary>
        /// Set by Init and clamped to cHWApiOpControlsMaxKeyboardKeys; 0 before Init.
        /// </summary>
        private int mNumKeys;
        /// <summary>
        /// Key codes copied once from the info struct in Init and returned without a copy by
        /// KeyCodes.
        /// </summary>
        private uint[] mKeyCodes;
        /// <summary>
        /// Per-key state array updated in place and returned by Keys.
        /// </summary>
        private Interface.OpControls.KeyState[] mKeyState;
        /// <summary>
        /// KeyEvent subscribers.
        /// </summary>
        private List<Interface.OpControls.KeyEventHandler> mSubscribedKeyEventHandler;

        public Keyboard() :
            base(Interface.OpControls.OpControlsType.Keyboard)
        {
            mNumKeys = 0;
            mKeyCodes = null;
            mKeyState = null;
            mSubscribedKeyEventHandler = new List<Interface.OpControls.KeyEventHandler>();
        }

        /// <inheritdoc /> 
        public int NumKeys
        {
            get
            {
                return mNumKeys;
            }
        }

        /// <inheritdoc /> 
        public uint[] KeyCodes
        {
            get
            {
                return mKeyCodes;
            }
        }

        /// <inheritdoc /> 
        public Interface.OpControls.KeyState[] Keys
        {
            // Each access reads the keyboard bit mask natively and rewrites mKeyState.
            get
            {
                NativeMethods.HWApiOpControlsKeyboardState keyboardState = new NativeMethods.HWApiOpControlsKeyboardState();

                // The state struct goes by ref so the native helper can fill its keyCode byte
                // array.
                int status = NativeMethods.HWApiOpControlsReadKeyboardHelper(Handle, ref keyboardState);
                if (status == 0)
                {
                    // update cached state with hwapi state
                    for (int key = 0; (key < mNumKeys) && (key < NativeMethods.cHWApiOpControlsMaxKeyboardKeys); key++)
                    {
                        // Keys are packed eight per byte, lowest bit first. For example, key 10
                        // uses byte 10/8 = 1 with mask 1 << (10 % 8) = 0x04.
                        byte mask = (byte)(1 << (key % 8));
                        // A set bit means pressed and a clear bit means released; every key up to
                        // mNumKeys is rewritten on each read.
                        if ((keyboardState.keyCode[key / 8] & mask) != 0)
                        {
                            mKeyState[key] = Interface.OpControls.KeyState.Pressed;
                        }
                        else
                        {
                            mKeyState[key] = Interface.OpControls.KeyState.Released;
                        }
                    }
                }
                else
                {
                    throw new NativeAccessException(new Exception(string.Format("HWApiOpControlsReadKeyboard failed with {0}", status)));
                }

                // Returns the shared array, so callers see it change on later reads.
                return mKeyState;
            }
        }

        /// <summary>
        /// Base initialisation first; then key count and codes are read and state arrays allocated.
        /// Returns false, with a trace, on any failure.
        /// </summary>
        public override bool Init(string name)
        {
            Trace.TraceInformation("Keyboard init {0}",name);

            // init superclass 
            if (!base.Init(name)) return false;

            try
            {
                NativeMethods.HWApiOpControlsKeyboardInfo keyboardInfo;
                keyboardInfo = new NativeMethods.HWApiOpControlsKeyboardInfo();

                int status = NativeMethods.HWApiOpControlsGetKeyboardInfoHelper(Handle, ref keyboardInfo);
                if (status == 0)
                {
                    // Clamps the reported count so the arrays and the bit-mask loop stay within
                    // the native maximum. A count above the maximum is cut down to it.
                    if (keyboardInfo.numKeys > NativeMethods.cHWApiOpControlsMaxKeyboardKeys)
                    {
                        keyboardInfo.numKeys = NativeMethods.cHWApiOpControlsMaxKeyboardKeys;
                    }
                    // The clamped count sizes both arrays and bounds the loop in Keys.
                    this.mNumKeys = keyboardInfo.numKeys;
                    this.mKeyCodes = new uint[mNumKeys];
                    this.mKeyState = new Interface.OpControls.KeyState[mNumKeys];
                    for(int i = 0; i < mNumKeys; i++)
                    {
                        // Copies the code for each key position.
                        mKeyCodes[i] = keyboardInfo.keyCode[i];
                        // All keys start as Released until the first Keys read.
                        mKeyState[i] = Interface.OpControls.KeyState.Released;
                    }
                }
                else
                {
                    Trace.TraceError("HWApiOpControlsGetKeyboardInfo failed with {0}", status);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("HWApiOpControlsGetKeyboardInfo failed with: {0}", ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only the native pressed constant maps to Pressed; every other value, including unknown
        /// ones, maps to Released.
        /// </summary>
        private Interface.OpControls.KeyState HWApiKeyStateToKeyState(int hwapiKeyState)
        {
            if (hwapiKeyState == NativeMethods.cHWApiOpControlsKeyStatePressed)
            {
                return Interface.OpControls.KeyState.Pressed;
            }
            else
            {
                return Interface.OpControls.KeyState.Released;
            }
        }

        /// <summary>
        /// Forwards a single key change from the event record; it does not update mKeyState.
        /// </summary>
        public override void EventCallback(NativeMethods.HWApiOpControlsReadEvent2Data evtData)
        {
            if (evtData.type != (int)Type) return;  // not our type of OpControls

            Interface.OpControls.IKeyEventArgs args = new Interface.OpControls.IKeyEventArgs();
            args.Name = Name;
            // Both the key code and the raw key code are passed to handlers unchanged.
            args.KeyCode = evtData.keyState.keyCode;
            args.KeyCodeRaw = evtData.keyState.keyCodeRaw;
            // Converted with the Pressed-or-Released rule above, so an unexpected native value
            // reaches handlers as Released.
            args.State = HWApiKeyStateToKeyState(evtData.keyState.keyState);
            args.Timestamp = evtData.timestamp;

            // execute all subscribed event handlers
            foreach (Interface.OpControls.KeyEventHandler h in mSubscribedKeyEventHandler.ToArray())
            {
                // Snapshot dispatch; a throwing handler stops the rest.
                h(this, args);
            }
        }

        /// <inheritdoc /> 
        public event Interface.OpControls.KeyEventHandler KeyEvent
        {
            // Adds the handler and registers the instance under the shared lock.
            add
            {
                lock (sEventHandlingLocker)
                {
                    mSubscribedKeyEventHandler.Add(value);
                    RegisterInstanceForEvents(this);
                }

            }
            remove
            {
                lock (sEventHandlingLocker)
                {
                    mSubscribedKeyEventHandler.Remove(value);
                    UnregisterInstanceForEvents(this);
                }
            }
        }        
    }

    /// <summary>
    /// Multi-position key switch: position read on demand, position count from Init, and
    /// PositionChanged events.
    /// </summary>
    internal class KeySwitch : OpControlsBase, Interface.OpControls.IKeySwitch
    {
        /// <summary>
        /// Last position read through the getter; events do not update it.
        /// </summary>
        private int mPosition;
        /// <summary>
        /// Position count from Init; 0 before Init or after it fails.
        /// </summary>
        private int mNumPositions;
        private List<Interface.OpControls.PositionChangedEventHandler> mSubscribedPositionChangedEventHandler;

        /// <summary>
        /// Gives the base the KeySwitch type, which EventCallback compares against the event's type
        /// field.
        /// </summary>
        public KeySwitch() :
            base(Interface.OpControls.OpControlsType.KeySwitch)
        {
            mNumPositions = 0;
            mPosition = 0;
            mSubscribedPositionChangedEventHandler = new List<Interface.OpControls.PositionChangedEventHandler>();
        }

        /// <inheritdoc /> 
        public int Position
        {
            // Reads the switch natively on each access; any nonzero status throws and leaves the
            // cached value as it was.
            get
            {
                NativeMethods.HWApiOpControlsKeyswitchState keyswitchState = new NativeMethods.HWApiOpControlsKeyswitchState();

                // The struct goes by ref so the native helper can fill position.
                int status = NativeMethods.HWApiOpControlsReadKeyswitchHelper(Handle, ref keyswitchState);
                if (status == 0)
                {
                    // update cached state with hwapi state
                    mPosition = keyswitchState.position;
                }
                else
                {
                    throw new NativeAccessException(new Exception(string.Format("HWApiOpControlsReadKeyswitch failed with {0}", status)));
                }

                // Returns the freshly read position; no check against NumPositions is made.
                return mPosition;
            }
        }

        ///<inheritdoc/>
        public int NumPositions
        {
            // Returns the count cached by Init and makes no native call.
            get
            {
                return mNumPositions;
            }
        }

        /// <summary>
        /// Base initialisation first; then the position count is read. Returns false, with a trace,
        /// on a nonzero status or any exception.
        /// </summary>
        public override bool Init(string name)
        {
            Trace.TraceInformation("Keyswitch init {0}", name);
            
            // init superclass 
            if (!base.Init(name)) return false;
            
            // get numPositions
            try
            {
                NativeMethods.HWApiOpControlsKeyswitchInfo keyswitchInfo;
                keyswitchInfo = new NativeMethods.HWApiOpControlsKeyswitchInfo();

                // The info struct goes by ref so the native helper can fill numPositions.
                int status = NativeMethods.HWApiOpControlsGetKeyswitchInfoHelper(Handle, ref keyswitchInfo);
                if (status == 0)
                {
                    // Stored only when the query succeeds.
                    this.mNumPositions = keyswitchInfo.numPositions;
                }
                else
                {
                    Trace.TraceError("HWApiOpControlsGetKeyswitchInfo failed with {0}", status);
                    return false;
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError("HWApiOpControlsGetKeyswitchInfo failed with: {0}", ex.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Filters by type and forwards keyswitchState.position from the event to the subscribers.
        /// </summary>
        public override void EventCallback(NativeMethods.HWApiOpControlsReadEvent2Data evtData)
        {
            if (evtData.type != (int)Type) return;  // not our type of OpControls
            
            Interface.OpControls.IPositionChangedEventArgs<int> args = new Interface.OpControls.IPositionChangedEventArgs<int>();
            args.Name = Name;
            // The position comes from the event record, so no native read happens during dispatch.
            args.Position = evtData.keyswitchState.position;
            args.Timestamp = evtData.timestamp;
            
            // execute all subscribed event handlers
            foreach (Interface.OpControls.PositionChangedEventHandler h in mSubscribedPositionChangedEventHandler.ToArray())
            {
                // Snapshot dispatch; a throwing handler stops the rest.
                h(this, args);
            }
        }
        
        /// <inheritdoc /> 
        public event Interface.OpControls.PositionChangedEventHandler PositionChanged
        {
            // Adds the handler and registers the instance under the shared lock.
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

    /// <summary>
    /// LED addressed by index, not by a control handle; it has no base class, no Init and no
    /// events, and every State access goes to the native get or set call.
    /// </summary>
    internal class Led : Interface.OpControls.ILed
    {
        /// <summary>
        /// Last state read or successfully written; Unknown until one of these happens.
        /// </summary>
        private Interface.OpControls.LedState mState;
        /// <summary>
        /// The index is passed to the native LED calls as uint.
        /// </summary>
        private int mIndex;

        /// <summary>
        /// Native LED state codes used only by the two conversion methods below.
        /// </summary>
        private const int cHWApiLedStateOff = 0;
        private const int cHWApiLedStateOn = 1;
        private const int cHWApiLedStateBlink = 2;

        /// <summary>
        /// Maps a native code to LedState. Any unlisted code returns Unknown instead of throwing,
        /// unlike the other mappings in this file.
        /// </summary>
        public static Interface.OpControls.LedState HWApiLedStateToLedState(int hwapiLedState)
        {
            switch (hwapiLedState)
            {
                case cHWApiLedStateOn:
                    return Interface.OpControls.LedState.On;
                case cHWApiLedStateOff:
                    return Interface.OpControls.LedState.Off;
                case cHWApiLedStateBlink:
                    return Interface.OpControls.LedState.Blink;
                // An unexpected native code reaches callers as LedState.Unknown.
                default:
                    return Interface.OpControls.LedState.Unknown;
            }
        }

        /// <summary>
        /// Reverse mapping used by the setter. Only Off, On and Blink are accepted; Unknown or any
        /// other value throws InvalidValueException.
        /// </summary>
        public static int LedStateToHWApiLedState(Interface.OpControls.LedState ledState)
        {
            // The Off default is either overwritten by a matching case or never used because the
            // default case throws.
            int value = cHWApiLedStateOff;
            switch (ledState)
            {
                case Interface.OpControls.LedState.Off:
                    value = cHWApiLedStateOff;
                    break;
                case Interface.OpControls.LedState.On:
                    value = cHWApiLedStateOn;
                    break;
                case Interface.OpControls.LedState.Blink:
                    value = cHWApiLedStateBlink;
                    break;
                default:
                    // Throwing here means the setter rejects a bad value before any native call is
                    // made.
                    throw new InvalidValueException(new Exception(string.Format("Invalid value {0} at LED set", ledState)));
            }
            return value;
        }

        /// <summary>
        /// Stores the index only; it does not check whether the LED exists, which surfaces later as
        /// NotEquippedException.
        /// </summary>
        public Led(int index)
        {
            mIndex = index;
            // Unknown until the first successful get or set.
            mState = Interface.OpControls.LedState.Unknown;
        }

        /// <inheritdoc />
        public Interface.OpControls.LedState State
        {
            // The status decides the outcome: not equipped throws NotEquippedException, OK goes on
            // to map the value, and anything else throws NativeAccessException.
            get
            {
                // Starts at 0 and is passed by ref for the native call to overwrite.
                int state = 0;
                int status = NativeMethods.HWApiOpControlsGetLED((uint)mIndex, ref state);
                // Not equipped is checked apart from other failures so callers can tell a missing
                // LED from an access error.
                switch(status)
                {
                    // An LED that is not fitted gets its own exception type, naming the index.
                    case NativeMethods.cHWApiResultNotEquipped:
                        throw new NotEquippedException(new Exception(string.Format("LED {0} not equipped", mIndex)));
                    case NativeMethods.cHWApiResultOk:
                        break;
                    default:
                        throw new NativeAccessException(new Exception(string.Format("HWApiOpControlsGetLED failed with {0}", status)));
                }
                // Reached only on OK; unlisted native codes become Unknown here.
                mState = HWApiLedStateToLedState(state);

                return mState;
            }
            // Converts first, so an invalid value throws before any native call; mState changes
            // only when the native set returns OK.
            set
            {
                // Throws InvalidValueException for Unknown or any unlisted value.
                int state = LedStateToHWApiLedState(value);
                int status = NativeMethods.HWApiOpControlsSetLED((uint)mIndex, state);
                switch(status)
                {
                    case NativeMethods.cHWApiResultNotEquipped:
                        throw new NotEquippedException(new Exception(string.Format("LED {0} not equipped", mIndex)));
                    // Caches the requested value only after the native call confirms success.
                    case NativeMethods.cHWApiResultOk:
                        mState = value;
                        break;
                    default:
                        throw new NativeAccessException(new Exception(string.Format("HWApiOpControlsSetLED failed with {0}", status)));
                }
            }
        }

        /// <summary>
        /// Index given at construction; it never changes.
        /// </summary>
        public int Index
        {
            get
            {
                return mIndex;
            }
        }
    }
}
