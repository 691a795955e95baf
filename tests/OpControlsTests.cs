/*
 * Tests each kind of operator control through HWApi.Get().OpControls by opening it by name, moving
 * it on the simulated device and checking both the property read and the event. Events arrive on
 * the event thread of OpControlsBase, which starts with the first subscription. For this reason
 * each test subscribes before the Simulate command it waits for. It also removes its handlers
 * before the using block disposes the control. Some tests set a control back to its first value at
 * the end, so a later test starts from it.
 */
using System.Linq;
using Talteto.HWApi.Implementation;
using Talteto.HWApi.Interface.OpControls;
using Xunit;

namespace Talteto.HWApi.Tests
{
    public class OpControlsTests
    {
        /// <summary>
        /// One shared operator-control object serves every test.
        /// </summary>
        private static IOpControls OpControls => HWApi.Get().OpControls;

        [Fact]
        public void GetAvailableControlsListsEveryControlWithTypeAndName()
        {
            var controls = OpControls.GetAvailableControls();

            // Fourteen controls share the twelve type codes, so some types have more than one
            // control, such as PS1 and PS2. None of them has the Unknown type.
            Assert.Equal(14, controls.Count);
            Assert.Contains(controls, c => c.Type == OpControlsType.Joystick && c.Name == "JOY1");
            Assert.Contains(controls, c => c.Type == OpControlsType.EmergencyStop && c.Name == "EMERGENCY_STOP");
            Assert.Contains(controls, c => c.Type == OpControlsType.PushSwitch && c.Name == "PS2");
            Assert.Equal(12, controls.Select(c => c.Type).Distinct().Count());
            Assert.DoesNotContain(controls, c => c.Type == OpControlsType.Unknown);
        }

        [Fact]
        public void UnknownOrOtherKindOfControlGivesNullAndDisposeClosesTheControl()
        {
            // A name the device does not know gives null.
            Assert.Null(OpControls.GetKeySwitch("KS9"));
            Assert.Null(OpControls.GetBuzzer("NO_BUZZER"));
            // JOY1 exists but is a joystick, so asking for it as a handwheel gives null as well.
            Assert.Null(OpControls.GetHandwheel("JOY1"));

            // the device has 64 handles: more opens pass only when Dispose closes
            for (int i = 0; i < 100; i++)
            {
                // One hundred opens exceed the device's 64 handles, so this loop passes only if
                // each Dispose closes its handle.
                using (var keySwitch = OpControls.GetKeySwitch("KS1"))
                {
                    Assert.Equal("KS1", keySwitch.Name);
                }
            }
        }

        [Fact]
        public void BuzzerBeepsReachTheDevice()
        {
            using (var buzzer = OpControls.GetBuzzer("BUZZER1"))
            {
                // Beep(200) reaches the device as "200 0": the first buzzer variant sends zero as
                // the second value.
                buzzer.Beep(200);
                Assert.Equal("200 0", Device.Simulate("buzzer BUZZER1"));
            }
            using (var buzzer2 = OpControls.GetBuzzer2("BUZZER1"))
            {
                buzzer2.Beep(300, 440);
                // The second variant sends both of its values: Beep(300, 440) reads back as "300
                // 440".
                Assert.Equal("300 440", Device.Simulate("buzzer BUZZER1"));
            }
        }

        [Fact]
        public void EmergencyStopStateAndStateChanged()
        {
            using (var emergencyStop = OpControls.GetEmergencyStop("EMERGENCY_STOP"))
            {
                // State code 0 reads as Ok and code 1 as Alarm.
                Device.Simulate("set EMERGENCY_STOP 0");
                Assert.Equal(EmergencyStopState.Ok, emergencyStop.State);

                var events = new Events<IPositionChangedEventArgs<EmergencyStopState>>();
                // The handler is subscribed after the state was set to 0, so the event awaited
                // below comes from the change to 1.
                emergencyStop.StateChanged += events.Add;
                Device.Simulate("set EMERGENCY_STOP 1");
                var e = events.WaitFor(args => args.Position == EmergencyStopState.Alarm);
                emergencyStop.StateChanged -= events.Add;

                                // The event names the control it was opened under.
                                Assert.Equal("EMERGENCY_STOP", e.Name);
                Assert.Equal(EmergencyStopState.Alarm, emergencyStop.State);

                // Code 7 matches neither state, so the State getter throws InvalidValueException.
                // The device is then set back to 0.
                Device.Simulate("set EMERGENCY_STOP 7");
                Assert.Throws<InvalidValueException>(() => emergencyStop.State);
                Device.Simulate("set EMERGENCY_STOP 0");
            }
        }

        [Fact]
        public void EnablingSwitchStateAndStateChanged()
        {
            using (var enablingSwitch = OpControls.GetEnablingSwitch("ENABLING_SWITCH"))
            {
                // Code 1 reads as Enable, 2 as Panic and 0 as Neutral.
                Device.Simulate("set ENABLING_SWITCH 1");
                Assert.Equal(EnablingSwitchState.Enable, enablingSwitch.State);

                var events = new Events<IPositionChangedEventArgs<EnablingSwitchState>>();
                enablingSwitch.StateChanged += events.Add;
                Device.Simulate("set ENABLING_SWITCH 2");
                events.WaitFor(e => e.Position == EnablingSwitchState.Panic);
                Device.Simulate("set ENABLING_SWITCH 0");
                events.WaitFor(e => e.Position == EnablingSwitchState.Neutral);
                enablingSwitch.StateChanged -= events.Add;
            }
        }

        [Fact]
        public void HandwheelNotchesPositionAndPositionChanged()
        {
            using (var handwheel = OpControls.GetHandwheel("HW1"))
            {
                // HW1 has 100 notches. The position written through the property reads back
                // unchanged.
                Assert.Equal(100, handwheel.NumNotches);
                handwheel.Position = 42;
                Assert.Equal(42, handwheel.Position);

                var events = new Events<IPositionChangedEventArgs<int>>();
                handwheel.PositionChanged += events.Add;
                // Moving the wheel on the device raises PositionChanged with the new position, and
                // the property then reads it too.
                Device.Simulate("set HW1 57");
                events.WaitFor(e => e.Position == 57);
                handwheel.PositionChanged -= events.Add;
                Assert.Equal(57, handwheel.Position);
            }
        }

        [Fact]
        public void Handwheel2StatePushbuttonAndTheirEvents()
        {
            using (var handwheel = OpControls.GetHandwheel2("HW1"))
            {
                Assert.True(handwheel.PushbuttonAvailable);
                // Position 5 from SetPosition and pushbutton 1 from the device both show in a
                // single State read.
                handwheel.SetPosition(5);
                Device.Simulate("push HW1 1");
                Assert.Equal(5, handwheel.State.Position);
                Assert.Equal(1, handwheel.State.PushbuttonPosition);

                var positions = new Events<IPositionChangedEventArgs<int>>();
                var pushbuttons = new Events<IPositionChangedEventArgs<int>>();
                handwheel.PositionChanged += positions.Add;
                handwheel.PushbuttonPositionChanged += pushbuttons.Add;
                // The pushbutton event from the push above can still be queued, so it is discarded
                // before waiting for the release.
                pushbuttons.Drain();
                Device.Simulate("push HW1 0");
                pushbuttons.WaitFor(e => e.Position == 0);
                Device.Simulate("set HW1 9");
                positions.WaitFor(e => e.Position == 9);
                handwheel.PositionChanged -= positions.Add;
                handwheel.PushbuttonPositionChanged -= pushbuttons.Add;

                // After the waits, both queues are empty. So each of the two commands raised
                // exactly one event, on exactly one of the handlers.
                Assert.Equal(0, positions.Count);
                Assert.Equal(0, pushbuttons.Count);
            }
        }

        [Fact]
        public void JoystickAxesRangesAndStateChanged()
        {
            using (var joystick = OpControls.GetJoystick("JOY1"))
            {
                // JOY1 has 3 axes, and each ranges from -127 to 127.
                Assert.Equal(3, joystick.NumAxes);
                Assert.All(joystick.Ranges, r => Assert.Equal((-127, 127), (r.MinValue, r.MaxValue)));

                Device.Simulate("axis JOY1 1 50");
                // The axis command takes an index: setting axis 1 to 50 reads back as {0, 50, 0}.
                Assert.Equal(new[] { 0, 50, 0 }, joystick.Axes);

                var events = new Events<IPositionChangedEventArgs<int[]>>();
                joystick.StateChanged += events.Add;
                Device.Simulate("axis JOY1 2 -20");
                // The event carries six values although NumAxes is 3. Axis 2 holds -20, and the
                // three values after the axes read 0.
                Assert.Equal(new[] { 0, 50, -20, 0, 0, 0 }, events.WaitFor(e => e.Position[2] == -20).Position);
                joystick.StateChanged -= events.Add;
                // Sets both moved axes back to 0 for later tests.
                Device.Simulate("axis JOY1 1 0");
                Device.Simulate("axis JOY1 2 0");
            }
        }

        [Fact]
        public void KeyboardKeysAndKeyEvent()
        {
            using (var keyboard = OpControls.GetKeyboard("KEYBOARD1"))
            {
                // There are eight keys, and KeyCodes lists one code per key index.
                Assert.Equal(8, keyboard.NumKeys);
                Assert.Equal(new uint[] { 0x70, 0x71, 0x72, 0x73, 0x74, 0x75, 0x76, 0x77 }, keyboard.KeyCodes);

                var events = new Events<IKeyEventArgs>();
                keyboard.KeyEvent += events.Add;
                Device.Simulate("key KEYBOARD1 2 1");
                // Pressing key index 2 gives the code at KeyCodes[2], 0x72, along with a raw code
                // of 0x3D.
                var e = events.WaitFor(args => args.KeyCode == 0x72);
                Assert.Equal((0x72u, 0x3Du, KeyState.Pressed), (e.KeyCode, e.KeyCodeRaw, e.State));
                Assert.Equal(KeyState.Pressed, keyboard.Keys[2]);
                // Only index 2 is pressed, so the other seven keys read as Released.
                Assert.Equal(7, keyboard.Keys.Count(k => k == KeyState.Released));

                Device.Simulate("key KEYBOARD1 2 0");
                events.WaitFor(args => args.KeyCode == 0x72 && args.State == KeyState.Released);
                keyboard.KeyEvent -= events.Add;
                Assert.Equal(KeyState.Released, keyboard.Keys[2]);
            }
        }

        [Fact]
        public void KeySwitchPositionsAndPositionChanged()
        {
            using (var keySwitch = OpControls.GetKeySwitch("KS1"))
            {
                // KS1 has 3 positions; the value set on the device reads back directly as the
                // position.
                Assert.Equal(3, keySwitch.NumPositions);
                Device.Simulate("set KS1 1");
                Assert.Equal(1, keySwitch.Position);

                var events = new Events<IPositionChangedEventArgs<int>>();
                keySwitch.PositionChanged += events.Add;
                Device.Simulate("set KS1 2");
                events.WaitFor(e => e.Position == 2);
                keySwitch.PositionChanged -= events.Add;
            }
        }

        [Fact]
        public void PotentiometerRangePositionAndPositionChanged()
        {
            using (var potentiometer = OpControls.GetPotentiometer("POT1"))
            {
                // POT1 ranges from 0 to 1000, and the values set below lie inside that range.
                Assert.Equal((0, 1000), (potentiometer.RangeMin, potentiometer.RangeMax));
                Device.Simulate("set POT1 250");
                Assert.Equal(250, potentiometer.Position);

                var events = new Events<IPositionChangedEventArgs<int>>();
                potentiometer.PositionChanged += events.Add;
                Device.Simulate("set POT1 750");
                events.WaitFor(e => e.Position == 750);
                potentiometer.PositionChanged -= events.Add;
            }
        }

        [Fact]
        public void PushButtonStateLedAndPositionChanged()
        {
            using (var pushButton = OpControls.GetPushButton("PB1"))
            using (var withoutLed = OpControls.GetPushButton("PB2"))
            {
                // PB1 has an LED. The LED state set through SetLedState comes back in the same
                // State read as the position.
                Assert.True(pushButton.LedAvailable);
                pushButton.SetLedState(LedState.Blink);
                Device.Simulate("set PB1 1");
                Assert.Equal((1, LedState.Blink), (pushButton.State.Position, pushButton.State.LedState));

                var events = new Events<IPositionChangedEventArgs<int>>();
                pushButton.PositionChanged += events.Add;
                Device.Simulate("set PB1 0");
                events.WaitFor(e => e.Position == 0);
                pushButton.PositionChanged -= events.Add;

                // PB2 has no LED, so its LED state reads as Unknown and SetLedState throws
                // NotEquippedException.
                Assert.False(withoutLed.LedAvailable);
                Assert.Equal(LedState.Unknown, withoutLed.State.LedState);
                Assert.Throws<NotEquippedException>(() => withoutLed.SetLedState(LedState.On));
            }
        }

        [Fact]
        public void PushSwitchStateLedAndPositionChanged()
        {
            using (var pushSwitch = OpControls.GetPushSwitch("PS1"))
            using (var withoutLed = OpControls.GetPushSwitch("PS2"))
            {
                // PS1 has an LED and PS2 has none, the same split as the push buttons above.
                Assert.True(pushSwitch.LedAvailable);
                pushSwitch.SetLedState(LedState.On);
                Device.Simulate("set PS1 1");
                Assert.Equal((1, LedState.On), (pushSwitch.State.Position, pushSwitch.State.LedState));

                var events = new Events<IPositionChangedEventArgs<int>>();
                pushSwitch.PositionChanged += events.Add;
                Device.Simulate("set PS1 0");
                events.WaitFor(e => e.Position == 0);
                pushSwitch.PositionChanged -= events.Add;

                Assert.False(withoutLed.LedAvailable);
                Assert.Throws<NotEquippedException>(() => withoutLed.SetLedState(LedState.Off));
            }
        }

        [Fact]
        public void RotarySwitchPositionsAndPositionChanged()
        {
            using (var rotarySwitch = OpControls.GetRotarySwitch("SWITCH1"))
            {
                // SWITCH1 has 8 positions; positions 3 and 6 are both within them.
                Assert.Equal(8, rotarySwitch.NumPositions);
                Device.Simulate("set SWITCH1 3");
                Assert.Equal(3, rotarySwitch.Position);

                var events = new Events<IPositionChangedEventArgs<int>>();
                rotarySwitch.PositionChanged += events.Add;
                Device.Simulate("set SWITCH1 6");
                events.WaitFor(e => e.Position == 6);
                rotarySwitch.PositionChanged -= events.Add;
            }
        }

        [Fact]
        public void SelectorSwitchPositionsAndPositionChanged()
        {
            using (var selectorSwitch = OpControls.GetSelectorSwitch("SELECTOR1"))
            {
                // SELECTOR1 has 4 positions; positions 2 and 3 are both within them.
                Assert.Equal(4, selectorSwitch.NumPositions);
                Device.Simulate("set SELECTOR1 2");
                Assert.Equal(2, selectorSwitch.Position);

                var events = new Events<IPositionChangedEventArgs<int>>();
                selectorSwitch.PositionChanged += events.Add;
                Device.Simulate("set SELECTOR1 3");
                events.WaitFor(e => e.Position == 3);
                selectorSwitch.PositionChanged -= events.Add;
            }
        }

        [Fact]
        public void LedsCountIndexAndState()
        {
            // GetLeds returns the five indices 0 to 4 and GetMaxLedIndex returns 4. GetLedCount
            // returns 4 because index 3 is not equipped.
            Assert.Equal(4, OpControls.GetLedCount());
            Assert.Equal(4, OpControls.GetMaxLedIndex());
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, OpControls.GetLeds().Select(led => led.Index));

            var led1 = OpControls.GetLed(1);
            // Each GetLed call for index 1 reads the state of the same device LED, so a new object
            // sees what led1 wrote.
            led1.State = LedState.Blink;
            Assert.Equal(LedState.Blink, OpControls.GetLed(1).State);
            led1.State = LedState.Off;
            Assert.Equal(LedState.Off, OpControls.GetLed(1).State);
            // Unknown is a read-only result and cannot be written, so setting it throws
            // InvalidValueException.
            Assert.Throws<InvalidValueException>(() => led1.State = LedState.Unknown);

            var missing = OpControls.GetLed(3);
            // Both reading and writing the unequipped LED at index 3 throw NotEquippedException.
            Assert.Throws<NotEquippedException>(() => missing.State);
            Assert.Throws<NotEquippedException>(() => missing.State = LedState.On);
        }

        [Fact]
        public void EventsReachOnlyTheSignalledControl()
        {
            // OpControlsBase passes an event only to instances whose handle equals the signalled
            // handle, so PB2's event must not reach PB1's handler.
            using (var pushButton1 = OpControls.GetPushButton("PB1"))
            using (var pushButton2 = OpControls.GetPushButton("PB2"))
            {
                var events1 = new Events<IPositionChangedEventArgs<int>>();
                var events2 = new Events<IPositionChangedEventArgs<int>>();
                pushButton1.PositionChanged += events1.Add;
                pushButton2.PositionChanged += events2.Add;

                Device.Simulate("set PB2 1");
                Assert.Equal("PB2", events2.WaitFor(e => e.Position == 1).Name);
                // The count is checked after PB2's event has arrived, so an event wrongly sent to
                // PB1 would already be queued.
                Assert.Equal(0, events1.Count);

                pushButton1.PositionChanged -= events1.Add;
                pushButton2.PositionChanged -= events2.Add;
                // PB2 is released after both handlers are removed, so no handler of this test
                // receives that event.
                Device.Simulate("set PB2 0");
            }
        }
    }
}
