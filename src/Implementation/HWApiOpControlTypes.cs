namespace Talteto.HWApi.Implementation
{
    /// <summary>
    /// Operator control type codes of HWApi.dll (HW_API_OP_CONTROLS_INFO.type, event type).
    /// They have the numbers of OpControlsType.
    /// </summary>
    internal enum HWApiOpControlTypes
    {
        /// <summary>
        /// These numbers must match the native type codes.
        /// HWApiOpControlsGetAvailableControlsHelper switches on them, and any code not listed here
        /// becomes Unknown.
        /// </summary>
        cHWApiOpControlsTypeJoystick = 1,
        cHWApiOpControlsTypeHandwheel = 2,
        cHWApiOpControlsTypePushButton = 3,
        cHWApiOpControlsTypeKeySwitch = 4,
        cHWApiOpControlsTypePotentiometer = 5,
        cHWApiOpControlsTypeRotarySwitch = 6,
        cHWApiOpControlsTypeSelectorSwitch = 7,
        cHWApiOpControlsTypeEmergencyStop = 8,
        cHWApiOpControlsTypeEnablingSwitch = 9,
        cHWApiOpControlsTypeKeyboard = 10,
        cHWApiOpControlsTypeBuzzer = 11,
        cHWApiOpControlsTypePushSwitch = 12
    }

    /// <summary>
    /// Event type codes of HWApiOpControlsReadEvent2Data.type beside the control types.
    /// </summary>
    internal enum HWApiOpControlEventsTypes
    {
        /// <summary>
        /// Preset into the event data before ReadEvent2, so a buffer the call does not fill still
        /// reads as no event.
        /// </summary>
        cHWApiOpControlsEventTypeNone = 0
    }
}
