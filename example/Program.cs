/*
 * Gets one hardware interface object from HWApi.Get and prints, in a fixed order, the type label
 * data, CPU temperature and fan speed, battery state, each listed operator control with its
 * current reading, connection box data and RFID availability. For each operator control, Main
 * calls ReadControl, which picks the typed getter for the control's kind and passes the result to
 * Read. Read formats the control and then disposes it.
 */
using System;
using System.Linq;
using Talteto.HWApi.Interface;
using Talteto.HWApi.Interface.OpControls;

namespace Talteto.HWApi.Example
{
    /// <summary>
    /// Prints what the library reads from the device: type label, diagnosis, operator controls,
    /// connection box and RFID reader.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            // Every later query goes through this one instance. The connection box and RFID lines
            // reach further members by casting it to other interface types.
            IHWApi hwApi = HWApi.Get();

            var deviceInfo = hwApi.TypeLabel.GetDeviceInfo();
            Console.WriteLine("Device: {0}, serial number {1} ({2}), order number {3}, hardware revision {4}, function variant {5}, IBN time {6}",
                deviceInfo.DeviceName, deviceInfo.SerialNumberText, deviceInfo.SerialNumber, deviceInfo.OrderNumber,
                deviceInfo.HardwareRervision, deviceInfo.FunctionVariant, deviceInfo.IbnTime);

            Console.WriteLine("CPU temperature: {0} (1/1000 °C), fan speed: {1} (1/1000 rpm)", hwApi.Diag.CpuTemp, hwApi.Diag.FanSpeed);
            // GetBatteryStatus is called only when this flag is true, so a device without battery
            // status prints a fixed line instead.
            if (hwApi.Diag.BatteryStatusAvailable)
            {
                var battery = hwApi.Diag.GetBatteryStatus();
                Console.WriteLine("Battery: AC line {0}, charge {1}, charging {2}, life {3} %, life time {4}",
                    battery.AcLineStatus, battery.ChargeStatus, battery.IsCharging, battery.LifePercent, battery.LifeTime);
            }
            else
            {
                Console.WriteLine("Battery: none");
            }

            IOpControls opControls = hwApi.OpControls;
            Console.WriteLine("Operator controls:");
            foreach (var control in opControls.GetAvailableControls())
            {
                Console.WriteLine("  {0} {1}: {2}", control.Type, control.Name, ReadControl(opControls, control));
            }

            // An explicit interface cast throws InvalidCastException at run time if the object
            // does not implement IConnectionBox3, which would end Main before the RFID line is
            // printed.
            var box = ((Interface.ConnectionBox.IConnectionBox3)hwApi.ConnectionBox).Info;
            Console.WriteLine("Connection box: connected {0}, serial number {1}, address {2}", box.IsConnected, box.SerialNumber, box.Address);

            // RFID is read through IHWApi2, so this cast has the same run-time condition as the
            // connection box cast.
            Console.WriteLine("RFID reader available: {0}", ((IHWApi2)hwApi).RFID.IsAvailable);
        }

        /// <summary>
        /// Calls the getter that matches control.Type with the control's name and formats its
        /// state. For example, a keyboard with three keys in the Pressed state yields "pressed keys
        /// 3", and a type without a case yields "-".
        /// </summary>
        private static string ReadControl(IOpControls opControls, IOpControlsInfo control)
        {
            switch (control.Type)
            {
                case OpControlsType.Joystick:
                    return Read(opControls.GetJoystick(control.Name), c => "axes " + string.Join(" ", c.Axes));
                case OpControlsType.Handwheel:
                    return Read(opControls.GetHandwheel2(control.Name), c => string.Format("position {0}, push button {1}", c.State.Position, c.State.PushbuttonPosition));
                case OpControlsType.PushButton:
                    return Read(opControls.GetPushButton(control.Name), c => string.Format("position {0}, LED {1}", c.State.Position, c.State.LedState));
                case OpControlsType.PushSwitch:
                    return Read(opControls.GetPushSwitch(control.Name), c => string.Format("position {0}, LED {1}", c.State.Position, c.State.LedState));
                case OpControlsType.KeySwitch:
                    return Read(opControls.GetKeySwitch(control.Name), c => "position " + c.Position);
                case OpControlsType.Potentiometer:
                    return Read(opControls.GetPotentiometer(control.Name), c => "position " + c.Position);
                case OpControlsType.RotarySwitch:
                    return Read(opControls.GetRotarySwitch(control.Name), c => "position " + c.Position);
                case OpControlsType.SelectorSwitch:
                    return Read(opControls.GetSelectorSwitch(control.Name), c => "position " + c.Position);
                case OpControlsType.EmergencyStop:
                    return Read(opControls.GetEmergencyStop(control.Name), c => "state " + c.State);
                case OpControlsType.EnablingSwitch:
                    return Read(opControls.GetEnablingSwitch(control.Name), c => "state " + c.State);
                case OpControlsType.Keyboard:
                    return Read(opControls.GetKeyboard(control.Name), c => "pressed keys " + c.Keys.Count(k => k == KeyState.Pressed));
                default:
                    return "-";
            }
        }

        /// <summary>
        /// Returns "not opened" when the getter returned null. Otherwise it runs read and disposes
        /// the control afterwards, even if read throws. For a joystick whose axes are 10 and -5,
        /// the result is "axes 10 -5".
        /// </summary>
        private static string Read<T>(T control, Func<T, string> read) where T : class, IDisposable
        {
            if (control == null)
            {
                return "not opened";
            }
            using (control)
            {
                return read(control);
            }
        }
    }
}
