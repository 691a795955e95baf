/*
 * Declares the public contracts for operator controls. IOpControls hands out each control kind by
 * name, each control interface exposes its current state and a change event, and the delegates fix
 * what each event carries. Position events use IPositionChangedEventArgs<int>, while emergency
 * stop, enabling switch and joystick events use the same args type with EmergencyStopState,
 * EnablingSwitchState or an int array. Versioned interfaces such as IBuzzer2 and IHandwheel2
 * extend the first version, so a version 2 object can be used wherever the first is expected.
 */
namespace Talteto.HWApi.Interface.OpControls
{
    /// <summary>
    /// The args type is generic; SelectorSwitch.EventCallback builds it with Name, Position and
    /// Timestamp, and here its position is typed as EmergencyStopState.
    /// </summary>
    public delegate void EmergencyStopStateChangedEventHandler(object sender, global::Talteto.HWApi.Interface.OpControls.IPositionChangedEventArgs<global::Talteto.HWApi.Interface.OpControls.EmergencyStopState> e);
    public delegate void EnablingSwitchStateChangedEventHandler(object sender, global::Talteto.HWApi.Interface.OpControls.IPositionChangedEventArgs<global::Talteto.HWApi.Interface.OpControls.EnablingSwitchState> e);
    /// <summary>
    /// Handwheel snapshot returning the wheel position and the push-button position together.
    /// </summary>
    public interface HandwheelState2
    {
        int Position { get; }
        int PushbuttonPosition { get; }
    }

    /// <summary>
    /// Each control interface repeats IOpControlsBase and IDisposable, so every control has a Name
    /// and can be disposed.
    /// </summary>
    public interface IBuzzer : global::Talteto.HWApi.Interface.OpControls.IOpControlsBase, System.IDisposable
    {
        void Beep(int length);
    }

    public interface IBuzzer2 : global::Talteto.HWApi.Interface.OpControls.IBuzzer, global::Talteto.HWApi.Interface.OpControls.IOpControlsBase, System.IDisposable
    {
        /// <summary>
        /// Overload that adds a frequency; the single-argument Beep stays available through
        /// IBuzzer.
        /// </summary>
        void Beep(int length, int freq);
    }

    public interface IEmergencyStop : global::Talteto.HWApi.Interface.OpControls.IOpControlsBase, System.IDisposable
    {
        global::Talteto.HWApi.Interface.OpControls.EmergencyStopState State { get; }
        event global::Talteto.HWApi.Interface.OpControls.EmergencyStopStateChangedEventHandler StateChanged;
    }

    public interface IEnablingSwitch : global::Talteto.HWApi.Interface.OpControls.IOpControlsBase, System.IDisposable
    {
        global::Talteto.HWApi.Interface.OpControls.EnablingSwitchState State { get; }
        event global::Talteto.HWApi.Interface.OpControls.EnablingSwitchStateChangedEventHandler StateChanged;
    }

    public interface IHandwheel : global::Talteto.HWApi.Interface.OpControls.IOpControlsBase, System.IDisposable
    {
        /// <summary>
        /// Position is settable here, and IHandwheel2 adds SetPosition as a method form of the same
        /// write.
        /// </summary>
        int Position { get; set; }
        int NumNotches { get; }
        event global::Talteto.HWApi.Interface.OpControls.PositionChangedEventHandler PositionChanged;
    }

    public interface IHandwheel2 : global::Talteto.HWApi.Interface.OpControls.IHandwheel, global::Talteto.HWApi.Interface.OpControls.IOpControlsBase, System.IDisposable
    {
        /// <summary>
        /// State returns both positions in one HandwheelState2, and PushbuttonPositionChanged
        /// reports the push button separately from PositionChanged.
        /// </summary>
        global::Talteto.HWApi.Interface.OpControls.HandwheelState2 State { get; }
        bool PushbuttonAvailable { get; }
        void SetPosition(int position);
        event global::Talteto.HWApi.Interface.OpControls.PositionChangedEventHandler PushbuttonPositionChanged;
    }

    public interface IJoystick : global::Talteto.HWApi.Interface.OpControls.IOpControlsBase, System.IDisposable
    {
        int[] Axes { get; }
        int NumAxes { get; }
        /// <summary>
        /// Each JoystickRange holds a MinValue and a MaxValue; StateChanged carries the axis values
        /// as an int array.
        /// </summary>
        global::Talteto.HWApi.Interface.OpControls.JoystickRange[] Ranges { get; }
        event global::Talteto.HWApi.Interface.OpControls.JoystickStateChangedEventHandler StateChanged;
    }

    public interface IKeySwitch : global::Talteto.HWApi.Interface.OpControls.IOpControlsBase, System.IDisposable
    {
        int Position { get; }
        int NumPositions { get; }
        event global::Talteto.HWApi.Interface.OpControls.PositionChangedEventHandler PositionChanged;
    }

    public interface IKeyboard : global::Talteto.HWApi.Interface.OpControls.IOpControlsBase, System.IDisposable
    {
        int NumKeys { get; }
        uint[] KeyCodes { get; }
        global::Talteto.HWApi.Interface.OpControls.KeyState[] Keys { get; }
        event global::Talteto.HWApi.Interface.OpControls.KeyEventHandler KeyEvent;
    }

    /// <summary>
    /// ILed does not extend IOpControlsBase: LEDs are fetched by integer index through IOpControls
    /// rather than by name, and they are not IDisposable.
    /// </summary>
    public interface ILed
    {
        global::Talteto.HWApi.Interface.OpControls.LedState State { get; set; }
        int Index { get; }
    }
    /// <summary>
    /// Factory for controls; each getter takes a control name, and GetAvailableControls lists the
    /// available type and name pairs.
    /// </summary>
    public interface IOpControls
    {
        System.Collections.Generic.IList<global::Talteto.HWApi.Interface.OpControls.IOpControlsInfo> GetAvailableControls();
        global::Talteto.HWApi.Interface.OpControls.IBuzzer GetBuzzer(string name);
        global::Talteto.HWApi.Interface.OpControls.IBuzzer2 GetBuzzer2(string name);
        global::Talteto.HWApi.Interface.OpControls.IEmergencyStop GetEmergencyStop(string name);
        global::Talteto.HWApi.Interface.OpControls.IEnablingSwitch GetEnablingSwitch(string name);
        global::Talteto.HWApi.Interface.OpControls.IHandwheel GetHandwheel(string name);
        global::Talteto.HWApi.Interface.OpControls.IHandwheel2 GetHandwheel2(string name);
        global::Talteto.HWApi.Interface.OpControls.IJoystick GetJoystick(string name);
        global::Talteto.HWApi.Interface.OpControls.IKeyboard GetKeyboard(string name);
        global::Talteto.HWApi.Interface.OpControls.IKeySwitch GetKeySwitch(string name);
        global::Talteto.HWApi.Interface.OpControls.IPotentiometer GetPotentiometer(string name);
        global::Talteto.HWApi.Interface.OpControls.IPushButton GetPushButton(string name);
        global::Talteto.HWApi.Interface.OpControls.IPushSwitch GetPushSwitch(string name);
        global::Talteto.HWApi.Interface.OpControls.IRotarySwitch GetRotarySwitch(string name);
        global::Talteto.HWApi.Interface.OpControls.ISelectorSwitch GetSelectorSwitch(string name);
        /// <summary>
        /// The LED count and the highest index are separate calls, and nothing in these
        /// declarations ties one to the other.
        /// </summary>
        int GetLedCount();
        int GetMaxLedIndex();
        global::Talteto.HWApi.Interface.OpControls.ILed GetLed(int ledIndex);
        System.Collections.Generic.IList<global::Talteto.HWApi.Interface.OpControls.ILed> GetLeds();
    }

    public interface IPotentiometer : global::Talteto.HWApi.Interface.OpControls.IOpControlsBase, System.IDisposable
    {
        int Position { get; }
        int RangeMin { get; }
        int RangeMax { get; }
        event global::Talteto.HWApi.Interface.OpControls.PositionChangedEventHandler PositionChanged;
    }

    /// <summary>
    /// IPushButton and IPushSwitch declare the same members and differ only as types, which lets
    /// IOpControls return each from its own getter.
    /// </summary>
    public interface IPushButton : global::Talteto.HWApi.Interface.OpControls.IOpControlsBase, System.IDisposable
    {
        global::Talteto.HWApi.Interface.OpControls.PushElementState State { get; }
        bool LedAvailable { get; }
        void SetLedState(global::Talteto.HWApi.Interface.OpControls.LedState state);
        event global::Talteto.HWApi.Interface.OpControls.PositionChangedEventHandler PositionChanged;
    }

    public interface IPushSwitch : global::Talteto.HWApi.Interface.OpControls.IOpControlsBase, System.IDisposable
    {
        global::Talteto.HWApi.Interface.OpControls.PushElementState State { get; }
        bool LedAvailable { get; }
        void SetLedState(global::Talteto.HWApi.Interface.OpControls.LedState state);
        event global::Talteto.HWApi.Interface.OpControls.PositionChangedEventHandler PositionChanged;
    }

    public interface IRotarySwitch : global::Talteto.HWApi.Interface.OpControls.IOpControlsBase, System.IDisposable
    {
        int Position { get; }
        int NumPositions { get; }
        event global::Talteto.HWApi.Interface.OpControls.PositionChangedEventHandler PositionChanged;
    }

    /// <summary>
    /// Implemented by SelectorSwitch, whose Position reads the hardware on every get and whose
    /// NumPositions returns the count cached by Init.
    /// </summary>
    public interface ISelectorSwitch : global::Talteto.HWApi.Interface.OpControls.IOpControlsBase, System.IDisposable
    {
        int Position { get; }
        int NumPositions { get; }
        event global::Talteto.HWApi.Interface.OpControls.PositionChangedEventHandler PositionChanged;
    }
    public interface JoystickRange
    {
        int MinValue { get; }
        int MaxValue { get; }
    }

    public delegate void JoystickStateChangedEventHandler(object sender, global::Talteto.HWApi.Interface.OpControls.IPositionChangedEventArgs<int[]> e);
    public delegate void KeyEventHandler(object sender, global::Talteto.HWApi.Interface.OpControls.IKeyEventArgs e);

    /// <summary>
    /// Shared by every control that reports a plain integer position.
    /// </summary>
    public delegate void PositionChangedEventHandler(object sender, global::Talteto.HWApi.Interface.OpControls.IPositionChangedEventArgs<int> e);
    /// <summary>
    /// State of a push element: its position together with its LED state.
    /// </summary>
    public interface PushElementState
    {
        int Position { get; }
        global::Talteto.HWApi.Interface.OpControls.LedState LedState { get; }
    }
}
