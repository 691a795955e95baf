namespace Talteto.HWApi.Interface.OpControls
{
    /// <summary>
    /// Represents the states of the emergency stop button
    /// </summary>
    public enum EmergencyStopState
    {
        /// <summary>
        /// Ok is 0, so an unset or default EmergencyStopState reads as Ok, not Alarm.
        /// </summary>
        Ok = 0,
        Alarm = 1
    }

    /// <summary>
    /// Represents the states of the enabling switch
    /// </summary>
    public enum EnablingSwitchState
    {
        /// <summary>
        /// The default value is Neutral. Panic is a separate state from Neutral.
        /// </summary>
        Neutral = 0,
        Enable = 1,
        Panic = 2
    }

    /// <summary>
    /// Represents the states of a (push!) key
    /// </summary>
    public enum KeyState
    {
        /// <summary>
        /// The default value is Released.
        /// </summary>
        Released = 0,
        Pressed = 1
    }

    /// <summary>
    /// Represents the states of a LED
    /// </summary>
    public enum LedState
    {
        /// <summary>
        /// LED state is unknown
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// LED is switched off.
        /// </summary>
        Off = 1,

        /// <summary>
        /// LED is switched on.
        /// </summary>
        On = 2,

        /// <summary>
        /// LED is fast blink (500ms on, 500ms off*)
        /// * duty cycle depends on control. off duration may be >= 500ms
        /// </summary>
        Blink = 3
    }

    /// <summary>
    /// Possible op controls types
    /// </summary>
    public enum OpControlsType
    {
        /// <summary>
        /// Unknown is 0 and therefore the default. The remaining types run from 1 to 12.
        /// </summary>
        Unknown = 0,
        Joystick = 1,
        Handwheel = 2,
        PushButton = 3,
        KeySwitch = 4,
        Potentiometer = 5,
        RotarySwitch = 6,
        SelectorSwitch = 7,
        EmergencyStop = 8,
        EnablingSwitch = 9,
        Keyboard = 10,
        Buzzer = 11,
        PushSwitch = 12
    }
}
