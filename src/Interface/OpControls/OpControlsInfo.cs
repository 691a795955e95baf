namespace Talteto.HWApi.Interface.OpControls
{
    /// <summary>
    /// Operator controls available info interface
    /// 
    /// An instance is returned on open. It provides the name of the opened operator control.
    /// The name provided will be defined by the hardware and may change with new targets. 
    /// The following may be used as a guide for V20.
    /// 
    /// operator control |    name
    /// ---------------- | ----------
    /// Joystick       | JOY1
    /// Handwheels     | HW1, HW2
    /// Pushbutton     | PB1 to PB8
    /// Key switch     | KS1
    /// Potentiometer  | POT1
    /// Rotary switch  | SWITCH1
    /// Emergency stop | EMERGENCY_STOP
    /// Enabling switch | ENABLING_SWITCH
    /// </summary>
    public interface IOpControlsInfo
    {
        /// <summary>
        /// Control type, see enum OpControlsType
        /// </summary>
        OpControlsType Type { get; }

        /// <summary>
        /// Name of the control, see class description
        /// </summary>
        string Name { get; }
    }
}
