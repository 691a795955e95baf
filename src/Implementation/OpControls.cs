using Talteto.HWApi.Interface.OpControls;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Talteto.HWApi.Implementation
{
    /// <summary>
    /// Each getter builds a new instance on every call. Nothing is cached or shared between
    /// callers.
    /// </summary>
    internal class OpControls : IOpControls
    {
        // gets list of available op controls
        public IList<IOpControlsInfo> GetAvailableControls()
        {
            var availableControls = NativeMethods.HWApiOpControlsGetAvailableControlsHelper();
            if (availableControls == null)
            {
                // A null from the native helper is passed on as is, unlike an empty list, which is
                // logged and returned.
                return null;
            }

            if (availableControls.Count > 0)
            {
                Trace.TraceInformation("Detected {0} operator controls:", availableControls.Count);
            }
            else
            {
                Trace.TraceInformation("No operator controls detected!");
            }

            foreach (var opControlInfo in availableControls)
            {
                Trace.TraceInformation("  type={0}, name={1}", opControlInfo.Type, opControlInfo.Name);
            }

            return availableControls;
        }

        // gets instance for buzzer
        public IBuzzer GetBuzzer(string name)
        {
            var buzzer = new Buzzer();
            // A failed Init gives null instead of an uninitialized instance. Every factory below
            // follows the same pattern.
            return buzzer.Init(name) ? buzzer : null;
        }

        // gets instance for buzzer2
        public IBuzzer2 GetBuzzer2(string name)
        {
            var buzzer2 = new Buzzer2();
            return buzzer2.Init(name) ? buzzer2 : null;
        }

        // gets instance for emergency stop
        public IEmergencyStop GetEmergencyStop(string name)
        {
            var emergencyStop = new EmergencyStop();
            return emergencyStop.Init(name) ? emergencyStop : null;
        }

        // gets instance for enabling switch
        public IEnablingSwitch GetEnablingSwitch(string name)
        {
            var enablingSwitch = new EnablingSwitch();
            return enablingSwitch.Init(name) ? enablingSwitch : null;
        }

        // gets instance for key switch
        public IKeySwitch GetKeySwitch(string name)
        {
            var keySwitch = new KeySwitch();
            return keySwitch.Init(name) ? keySwitch : null;
        }

        // gets instance for handwheel
        public IHandwheel GetHandwheel(string name)
        {
            var handwheel = new Handwheel();
            return handwheel.Init(name) ? handwheel : null;
        }

        // gets instance for handwheel2
        public IHandwheel2 GetHandwheel2(string name)
        {
            var handwheel2 = new Handwheel2();
            return handwheel2.Init(name) ? handwheel2 : null;
        }

        // gets instance for joystick
        public IJoystick GetJoystick(string name)
        {
            var joystick = new Joystick();
            return joystick.Init(name) ? joystick : null;
        }

        // gets instance for keyboard
        public IKeyboard GetKeyboard(string name)
        {
            var keyboard = new Keyboard();
            return keyboard.Init(name) ? keyboard : null;
        }

        // gets instance for potentiometer
        public IPotentiometer GetPotentiometer(string name)
        {
            var potentiometer = new Potentiometer();
            return potentiometer.Init(name) ? potentiometer : null;
        }

        // gets instance for push button
        public IPushButton GetPushButton(string name)
        {
            var pushButton = new PushButton();
            return pushButton.Init(name) ? pushButton : null;
        }

        // gets instance for push swiotch
        public IPushSwitch GetPushSwitch(string name)
        {
            var pushSwitch = new PushSwitch();
            return pushSwitch.Init(name) ? pushSwitch : null;
        }

        // gets instance for rotary switch
        public IRotarySwitch GetRotarySwitch(string name)
        {
            var rotarySwitch = new RotarySwitch();
            return rotarySwitch.Init(name) ? rotarySwitch : null;
        }

        // gets instance for selector switch
        public ISelectorSwitch GetSelectorSwitch(string name)
        {
            var selectorSwitch = new SelectorSwitch();
            return selectorSwitch.Init(name) ? selectorSwitch : null;
        }

        // gets the number of LEDs available on the the operator control elements connected to the
        // controller.
        public int GetLedCount()
        {
            var value = 0u;
            try
            {
                var returnCode = NativeMethods.HWApiOpControlsGetLEDCount(ref value);
                if (returnCode == 0)
                {
                    // The native value is unsigned. In an unchecked context, a value above
                    // int.MaxValue would turn negative here.
                    return (int)value;
                }

                Trace.TraceError("HWApiOpControlsGetLEDCount failed with {0}", returnCode);
            }
            catch (Exception err)
            {
                Trace.TraceError("HWApiOpControlsGetLEDCount failed with: {0}", err.Message);
            }

            // -1 is returned on both a nonzero return code and an exception, so callers must check
            // for it before using the result as a count.
            return (-1);
        }

        // the maximum existing index of a LED
        public int GetMaxLedIndex()
        {
            var maxLedIndex = 0u;
            try
            {
                var returnCode = NativeMethods.HWApiOpControlsGetMaxLEDIndex(ref maxLedIndex);
                if (returnCode == 0)
                {
                    return (int)maxLedIndex;
                }

                Trace.TraceError("HWApiOpControlsGetMaxLEDIndex failed with {0}", returnCode);
            }
            catch (Exception err)
            {
                Trace.TraceError("HWApiOpControlsGetMaxLEDIndex failed with: {0}", err.Message);
            }

            // Same -1 failure value as GetLedCount, which makes GetLeds return an empty list.
            return (-1);
        }

        // Get LED
        public ILed GetLed(int ledIndex)
        {
            // The index is not range-checked here, and no native call is made.
            return new Led(ledIndex);
        }

        // returns the list of all available LEDs
        public IList<ILed> GetLeds()
        {
            IList<ILed> result = null;

            var maxLedIndex = GetMaxLedIndex();
            result = new List<ILed>();
            // The bound is inclusive, so a max index of 3 yields LEDs 0 to 3. A failed
            // GetMaxLedIndex returns -1, so the loop never runs and the list is empty.
            for (var ledIndex = 0; ledIndex <= maxLedIndex; ledIndex++)
            {
                // A Led that throws is skipped, so the list may hold fewer than maxLedIndex + 1
                // entries and list positions need not equal LED indices.
                try
                {
                    var led = GetLed(ledIndex);
                    result.Add(led);
                }
                catch (Exception)
                {
                    // ignore
                }
            }

            return (result);
        }
    }
}
