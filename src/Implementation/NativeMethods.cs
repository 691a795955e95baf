/*
 * Declares cdecl P/Invoke bindings into HWApi.dll for device type labels, operator controls, LEDs,
 * diagnosis, connection box and RFID, along with the result codes, constants and sequential or
 * explicit-layout structs these calls exchange. Handle-based operator-control imports are private
 * and reached through public Helper methods. Each Helper takes a 64-bit handle and, depending on
 * Environment.Is64BitProcess, either forwards it to NativeMethods_x64 or narrows it to Int32 for
 * the import declared here. A handle comes from HWApiOpControlsOpenHelper and is then passed to
 * the info, read, write, event and close helpers. Code here treats only cHWApiResultOk as success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Diagnostics;

using Talteto.HWApi.Interface.OpControls;

namespace Talteto.HWApi.Implementation
{
    /* Native HWApi.dll functions, constants and structs */
    internal class NativeMethods
    {
        /* Result codes */
        public const int cHWApiResultOk = 0;
        /// <summary>
        /// Minus one also serves as a preset: the open and close helpers start their result at it,
        /// and the event helper presets the signalled handle to it, so a handle still at -1 means
        /// the native call delivered none.
        /// </summary>
        public const int cHWApiResultNotOk = -1;
        /// <summary>
        /// The helpers in this class only test a status for equality with cHWApiResultOk, so
        /// timeout, not-equipped, not-connected and any unlisted code all take the failure path;
        /// callers that need the reason compare the returned value with these constants.
        /// </summary>
        public const int cHWApiResultTimeout = -4;
        public const int cHWApiResultNotEquipped = -6;
        public const int cHWApiResultNotConnected = -7;

        /// <summary>
        /// Every DllImport in this class names this constant. The runtime loads the library when
        /// one of these bindings is first called, so an absent or unloadable DLL shows up as
        /// DllNotFoundException at that call. The control-enumeration helper catches it and the
        /// other helpers let it propagate.
        /// </summary>
        public const string HWApiDllName = "HWApi.dll";   // The name of the DLL

        /* Type label */
        public const int cTypePltDeviceBase = 0;
        /// <summary>
        /// Fixes both text fields of TypePltDeviceInfo at 60 characters each;
        /// StrPlaceholder60BytesLong matches that span with fifteen 4-byte integers (15 × 4 = 60),
        /// so the two device-info structs share one 140-byte layout.
        /// </summary>
        private const int cTypePltTextLen = 60;

        /* Operator controls */
        public const uint cHWApiOpControlsMaxInfoEntries = 256;

        /* Handwheel */
        public const int cHWApiEventSourceFlagHandwheel = 1;         // Handwheel activation

        /* Push button */
        public const int cHWApiEventSourceFlagPushbutton = 2;        // Pushbutton activation

        /* Enabling switch */
        public const int cHWApiOpControlsEnablingSwitchPositionNeutral = 0;    // Not pressed
        public const int cHWApiOpControlsEnablingSwitchPositionEnable = 1;     // First step pressed
        public const int cHWApiOpControlsEnablingSwitchPositionPanic = 2;      // Second step pressed

        /* Emergency stop */
        public const int cHWApiOpControlsEmergencystopPositionOk = 0;          // Failsafe contact closed => EMERGENCY STOP function not activated
        public const int cHWApiOpControlsEmergencystopPositionAlarm = 1;       // Failsafe contact open => EMERGENCY STOP function activated

        /* Joystick */
        public const int cHWApiOpControlsMaxJoystickAxes = 6;

        /* Keyboard */
        public const int cHWApiOpControlsMaxKeyboardKeys = 128;                /* max. number of keys */
        /// <summary>
        /// Worked out: (128 + 7) / 8 = 135 / 8 = 16 in integer division, one bit per key. This
        /// sizes the keyCode array of HWApiOpControlsKeyboardState, which both keyboard read calls
        /// fill, so it must change together with cHWApiOpControlsMaxKeyboardKeys.
        /// </summary>
        public const int cHWApiOpControlsKeyboardBitmapBytes = 16;             /* (cHWApiOpControlsMaxKeyboardKeys + 7) / 8 */
        public const int cHWApiOpControlsKeyStateReleased = 0;                 /* key released */
        public const int cHWApiOpControlsKeyStatePressed = 1;                   /* key pressed */

        /* Diagnosis */
        public const uint HWApiDiagSensorCpuTemp = 4;
        /// <summary>
        /// Sensor identifiers are uint to match the sensor parameter of HWApiDiagGetSensor, which
        /// writes the reading into an Int32 passed by reference.
        /// </summary>
        public const uint HWApiDiagSensorFanSpeed = 5;

        /// <summary>
        /// Values of HWApiDiagBatteryStatus.acLineStatus; the unknown case is -1, so the field is
        /// signed.
        /// </summary>
        public const int HWApiDiagBatteryAcLineStatusUnknown = -1; /* battery */
        public const int HWApiDiagBatteryAcLineStatusOffline = 0;
        public const int HWApiDiagBatteryAcLineStatusOnline = 1;

        /// <summary>
        /// Values of HWApiDiagBatteryStatus.chargeStatus, running from 0 for unknown through 4 for
        /// critical.
        /// </summary>
        public const int HWApiDiagBatteryChargeStatusUnknown = 0;
        public const int HWApiDiagBatteryChargeStatusHigh = 1;
        public const int HWApiDiagBatteryChargeStatusMiddle = 2;
        public const int HWApiDiagBatteryChargeStatusLow = 3;
        public const int HWApiDiagBatteryChargeStatusCritical = 4;

        /// <summary>
        /// Bit 0 of HWApiDiagBatteryStatus.addInfoFlags, tested with a bitwise AND: for example,
        /// addInfoFlags 0x00000003 &amp; 0x00000001 is non-zero, so the charging bit is set.
        /// </summary>
        public const uint HWApiDiagBatteryStatusAddInfoFlagCharging = 0x00000001;

        /* Connection box */
        public const int cHWApiConnectionBoxCommandConnect = 0x00000001;
        /// <summary>
        /// Command codes are passed as the Int32 argument of HWApiConnectionBoxSetCommand.
        /// </summary>
        public const int cHWApiConnectionBoxCommandDisconnect = 0x00000002;
        public const int cHWApiConnectionBoxCommandCancel = 0x00000003;

        /// <summary>
        /// Event codes come back through the eventType reference of HWApiConnectionBoxGetEvent. Its
        /// data union overlays all members at offset 0 with no tag of its own, so this code is what
        /// tells a caller which member to read. Apart from NotDetected, each code has a like-named
        /// member.
        /// </summary>
        public const int cHWApiConnectionBoxEventAddressChanged = 0x00000001;
        public const int cHWApiConnectionBoxEventDetected = 0x00000002;
        public const int cHWApiConnectionBoxEventConnectPossible = 0x00000003;
        public const int cHWApiConnectionBoxEventConnectNotPossible = 0x00000004;
        public const int cHWApiConnectionBoxEventConnected = 0x00000005;
        public const int cHWApiConnectionBoxEventDisconnectPossible = 0x00000006;
        public const int cHWApiConnectionBoxEventDisconnectNotPossible = 0x00000007;
        public const int cHWApiConnectionBoxEventNotDetected = 0x00000008;
        public const int cHWApiConnectionBoxEventWalUpdate = 0x00000009;

        /// <summary>
        /// Zone values written by HWApiConnectionBoxGetWorkAreaInfo and carried in
        /// HWApiConnectionBoxWalUpdateEventData.zone alongside a distance.
        /// </summary>
        public const int cConnectionBoxWorkAreaZoneNormal = 1;
        public const int cConnectionBoxWorkAreaZoneWarning = 2;
        public const int cConnectionBoxWorkAreaZoneAlarm = 3;

        /* RFID */
        public const int cRFIDEventCardAttached = 0x00000001;
        /// <summary>
        /// Both RFID event codes come back through the eventType reference of HWApiRFIDGetEvent.
        /// </summary>
        public const int cRFIDEventCardDetached = 0x00000002;
        /// <summary>
        /// LED states passed as the Int32 state argument of HWApiRFIDSetLED.
        /// </summary>
        public const int cRFIDLedStateOff = 0;
        public const int cRFIDLedStateOn = 1;
        /// <summary>
        /// Matches the eight single-byte fields b0 to b7 of HWApiRFIDUid, which HWApiRFIDGetUid
        /// fills.
        /// </summary>
        public const int cRFIDUidLen = 8;

        /* Type label */
        /*! \brief Get controller information (article number, serial number, device name, ...). */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiTypeLabelGetDeviceInfo(int typePltDevice, ref TypePltDeviceInfo state);

        /* Operator controls */

        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        public static extern int HWApiOpControlsGetAvailableControls(out System.IntPtr op);

        /// <summary>
        /// Private 32-bit binding: the name is marshaled as a null-terminated ANSI string and the
        /// new handle is written into an Int32. HWApiOpControlsOpenHelper calls it only when the
        /// process is not 64-bit, and widens the handle to long.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 HWApiOpControlsOpen([MarshalAs(UnmanagedType.LPStr)] string name, ref Int32 handle32);

        /// <summary>
        /// Private 32-bit binding reached through HWApiOpControlsCloseHelper, which narrows the
        /// long handle before the call.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 HWApiOpControlsClose(int handle32);

        /// <summary>
        /// Takes no handle, so, like the LED, diagnosis, connection box and RFID bindings, it is
        /// public and called directly, with no 32/64-bit helper between caller and DLL.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiOpControlsGetTimestamp(ref uint timestamp);

        /* Handwheel */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 HWApiOpControlsGetHandwheelInfo(int handle32, ref HWApiOpControlsHandwheelInfo info);

        /// <summary>
        /// Fills only the position field; the ...2 variant below also reports the handwheel's
        /// pushbutton.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 HWApiOpControlsReadHandwheel(int handle32, ref HWApiOpControlsHandwheelState state);

        /// <summary>
        /// Same call shape as HWApiOpControlsGetHandwheelInfo, but with a struct that adds
        /// pushbuttonAvailable, so the marshaled buffer is 12 bytes instead of 8: the trailing byte
        /// is padded to 4-byte alignment.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 HWApiOpControlsGetHandwheelInfo2(int handle32, ref HWApiOpControlsHandwheelInfo2 info);

        /// <summary>
        /// Reads a two-field state: the handwheel position and the pushbutton position.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 HWApiOpControlsReadHandwheel2(int handle32, ref HWApiOpControlsHandwheelState2 state);

        /// <summary>
        /// The state is passed by value, so the native side gets a copy of position and cannot
        /// change the caller's struct; the returned code is the only feedback.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 HWApiOpControlsWriteHandwheel(int handle32, HWApiOpControlsHandwheelState state);

        /* Key switch */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 HWApiOpControlsGetKeyswitchInfo(int handle32, ref HWApiOpControlsKeyswitchInfo info);

        /// <summary>
        /// Writes the current key switch position into state.position.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 HWApiOpControlsReadKeyswitch(int handle32, ref HWApiOpControlsKeyswitchState state);

        /* Potentiometer */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 HWApiOpControlsGetPotentiometerInfo(int handle32, ref HWApiOpControlsPotentiometerInfo info);

        /// <summary>
        /// Writes the current potentiometer position; the min and max from
        /// HWApiOpControlsGetPotentiometerInfo describe its range.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 HWApiOpControlsReadPotentiometer(int handle32, ref HWApiOpControlsPotentiometerState state);

        /* Push switch */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 HWApiOpControlsGetPushswitchInfo(int handle32, ref HWApiOpControlsPushswitchInfo info);

        /// <summary>
        /// Reports both the push switch position and its LED state in one struct.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 HWApiOpControlsReadPushswitch(int handle32, ref HWApiOpControlsPushswitchState state);

        /* Push switch LED */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 HWApiOpControlsWritePushswitchLED(int handle32, int ledState);

        /* Push button */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 HWApiOpControlsGetPushbuttonInfo(int handle32, ref HWApiOpControlsPushbuttonInfo info);

        /// <summary>
        /// Reports the push button's position and LED state together; the LED itself is set by
        /// HWApiOpControlsWritePushbuttonLED, which passes an Int32 by value.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 HWApiOpControlsReadPushbutton(int handle32, ref HWApiOpControlsPushbuttonState state);

        /* Push button LED */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 HWApiOpControlsWritePushbuttonLED(int handle32, int ledState);

        /* Enabling switch */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 HWApiOpControlsReadEnablingswitch(int handle32, ref HWApiOpControlsEnablingswitchState state);

        /* Emergency stop */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 HWApiOpControlsReadEmergencystop(int handle32, ref HWApiOpControlsEmergencystopState state);

        /* Rotary switch */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 HWApiOpControlsGetRotaryswitchInfo(int handle32, ref HWApiOpControlsRotaryswitchInfo info);

        /// <summary>
        /// Rotary switch read; numPositions from the matching info call gives the count of
        /// positions.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 HWApiOpControlsReadRotaryswitch(int handle32, ref HWApiOpControlsRotaryswitchState state);

        /* Joystick */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 HWApiOpControlsGetJoystickInfo(int handle32, ref HWApiOpControlsJoystickInfo info);

        /// <summary>
        /// The state carries six Int32 axis values in a by-value array, matching
        /// cHWApiOpControlsMaxJoystickAxes.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 HWApiOpControlsReadJoystick(int handle32, ref HWApiOpControlsJoystickState state);

        /* Selector switch */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 HWApiOpControlsGetSelectorswitchInfo(int handle32, ref HWApiOpControlsSelectorswitchInfo info);

        /// <summary>
        /// Selector switch read, shaped like the key switch and rotary switch reads.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 HWApiOpControlsReadSelectorswitch(int handle32, ref HWApiOpControlsSelectorswitchState state);

        /* Keyboard */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 HWApiOpControlsGetKeyboardInfo(int handle32, ref HWApiOpControlsKeyboardInfo info);

        /// <summary>
        /// Fills a 16-byte bitmap with one bit per key.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 HWApiOpControlsReadKeyboard(int handle32, ref HWApiOpControlsKeyboardState state);

        /// <summary>
        /// Same signature and state struct as HWApiOpControlsReadKeyboard, so both fill the same
        /// 16-byte bitmap layout.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 HWApiOpControlsReadKeyboardRaw(int handle32, ref HWApiOpControlsKeyboardState state);

        /* Buzzer */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 HWApiOpControlsWriteBuzzer(int handle32, HWApiOpControlsBuzzerState buzzerState);

        /* Buzzer 2 */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 HWApiOpControlsWriteBuzzer2(int handle32, HWApiOpControlsBuzzerState2 buzzerState);

        /* Operator control events */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        private static extern Int32 HWApiOpControlsReadEvent2(int[] handle32List, uint numHandles, ref int handle32,
            ref HWApiOpControlsReadEvent2Data evtData, uint evtDataBufSize, int timeoutMs);

        /* LEDs */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiOpControlsGetLEDCount(ref uint ledCount);

        /// <summary>
        /// Writes the highest LED index into a uint; HWApiOpControlsGetLED and
        /// HWApiOpControlsSetLED take such an index as their first argument.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiOpControlsGetMaxLEDIndex(ref uint maxLedIndex);

        /// <summary>
        /// Reads one LED's state as an Int32 by index; no operator-control handle is needed.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiOpControlsGetLED(uint ledIndex, ref int ledState);

        /// <summary>
        /// Sets one LED by index, passing the state by value.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiOpControlsSetLED(uint ledIndex, int ledState);

        /* Diagnosis */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiDiagGetSensor(uint sensor, ref Int32 value);

        /// <summary>
        /// Fills the five 4-byte fields of HWApiDiagBatteryStatus, 20 bytes in all.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiDiagGetBatteryStatus(ref HWApiDiagBatteryStatus batteryStatus);

        /* Connection box */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiConnectionBoxGetDeviceInfo(ref TypePltDeviceInfo state);

        /// <summary>
        /// Writes the current setting of the connection box address switch into a uint.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiConnectionBoxGetAddressSwitch(ref uint address);

        /// <summary>
        /// Like HWApiConnectionBoxGetAddressSwitch, but takes a timeout in milliseconds before the
        /// address reference.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiConnectionBoxGetAddressSwitchEvent(Int32 timeoutMs, ref uint address);

        /// <summary>
        /// Takes one of the cHWApiConnectionBoxCommand codes.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiConnectionBoxSetCommand(Int32 command);

        /// <summary>
        /// evtDataBufSize tells the native side how many bytes evtData spans;
        /// HWApiConnectionBoxGetEventHelper computes it with Marshal.SizeOf so callers need not.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiConnectionBoxGetEvent(Int32 timeoutMs, ref Int32 eventType,
            ref HWApiConnectionBoxGetEventData evtData, uint evtDataBufSize);

        /// <summary>
        /// Writes the work-area distance as a double and the zone as an Int32 that matches the
        /// cConnectionBoxWorkAreaZone values.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiConnectionBoxGetWorkAreaInfo(ref double distance, ref Int32 zone);

        /* RFID */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiRFIDGetEvent(Int32 timeoutMs, ref Int32 eventType);

        /// <summary>
        /// Writes a size into a uint; callers can use it to size the byte arrays for
        /// HWApiRFIDReadUserData and HWApiRFIDWriteUserData.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiRFIDGetUserDataSize(ref uint size);

        /// <summary>
        /// The LED selector is a uint and the state an Int32, such as cRFIDLedStateOff or
        /// cRFIDLedStateOn.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiRFIDSetLED(uint led, Int32 state);

        /// <summary>
        /// Availability arrives as a single byte, with no bool marshaling applied.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiRFIDModuleAvailable(ref byte available);

        /// <summary>
        /// Fills the eight-byte HWApiRFIDUid struct in place.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiRFIDGetUid(ref HWApiRFIDUid uid);

        /// <summary>
        /// The byte array is passed as a pointer with no length of its own and is marked [Out], so
        /// the bytes the DLL writes appear in buf; buf should hold at least len bytes.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiRFIDReadUserData(uint addr, [Out] byte[] buf, uint len);

        /// <summary>
        /// Marked [In], so the array contents go to the DLL and nothing is copied back; as with the
        /// read, len should not exceed buf.Length.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiRFIDWriteUserData(uint addr, [In] byte[] buf, uint len);

        /* Operator controls */
        public static IList<IOpControlsInfo> HWApiOpControlsGetAvailableControlsHelper()
        {
            // Builds the list of available operator controls. It asks the DLL for a pointer to an
            // HWApiOpControlsInfos block, copies that into a managed struct, and turns each entry
            // into an OpControlsInfo with a mapped type and an ANSI name. A status other than
            // cHWApiResultOk yields an empty list, while any exception yields null, so callers
            // must handle both.
            List<IOpControlsInfo> result = new List<IOpControlsInfo>();
            // Covers the native call and the marshaling: a DllNotFoundException or
            // EntryPointNotFoundException from the binding, or an exception from PtrToStructure or
            // PtrToStringAnsi, ends in the catch below.
            try
            {
                IntPtr op;
                // op is only dereferenced when the DLL reports success.
                if (HWApiOpControlsGetAvailableControls(out op) == cHWApiResultOk)
                {
                    if (Marshal.PtrToStructure(op, typeof(HWApiOpControlsInfos)).GetType() == typeof(HWApiOpControlsInfos))
                    {
                        // Copies the fixed-size block: a uint count followed by 256
                        // HWApiOpControlsInfo entries. Each entry is an int plus a pointer, so the
                        // block is 4 + 256 × 8 = 2052 bytes in a 32-bit process. In a 64-bit one,
                        // with padding before the pointer-aligned array, it is 8 + 256 × 16 = 4104
                        // bytes.
                        HWApiOpControlsInfos llOpControlsInfos = (HWApiOpControlsInfos)Marshal.PtrToStructure(op, typeof(HWApiOpControlsInfos));
                        // The loop stops at the smaller of the reported count and 256. A count of
                        // 300 yields 256 entries and can never index past the by-value array; a
                        // count of 0 yields an empty list.
                        for(uint i=0; i < llOpControlsInfos.noOfOpControlsInfos && i < cHWApiOpControlsMaxInfoEntries; ++i)
                        {
                            // name points to a null-terminated ANSI string; PtrToStringAnsi copies
                            // it into a managed string and returns null if the pointer is
                            // IntPtr.Zero.
                            string name = Marshal.PtrToStringAnsi(llOpControlsInfos.opcontrolsInfo[i].name);
                            int type = llOpControlsInfos.opcontrolsInfo[i].type;

                            OpControlsType opControlType;

                            // Translates the native type code through the HWApiOpControlTypes
                            // values into OpControlsType. Twelve codes are named, and any other
                            // code becomes Unknown, so the entry is still listed instead of being
                            // dropped.
                            switch (type)
                            {
                                case (int)HWApiOpControlTypes.cHWApiOpControlsTypeJoystick: opControlType = OpControlsType.Joystick; break;
                                case (int)HWApiOpControlTypes.cHWApiOpControlsTypeHandwheel: opControlType = OpControlsType.Handwheel; break;
                                case (int)HWApiOpControlTypes.cHWApiOpControlsTypePushButton: opControlType = OpControlsType.PushButton; break;
                                case (int)HWApiOpControlTypes.cHWApiOpControlsTypeKeySwitch: opControlType = OpControlsType.KeySwitch; break;
                                case (int)HWApiOpControlTypes.cHWApiOpControlsTypePotentiometer: opControlType = OpControlsType.Potentiometer; break;
                                case (int)HWApiOpControlTypes.cHWApiOpControlsTypeRotarySwitch: opControlType = OpControlsType.RotarySwitch; break;
                                case (int)HWApiOpControlTypes.cHWApiOpControlsTypeSelectorSwitch: opControlType = OpControlsType.SelectorSwitch; break;
                                case (int)HWApiOpControlTypes.cHWApiOpControlsTypeEmergencyStop: opControlType = OpControlsType.EmergencyStop; break;
                                case (int)HWApiOpControlTypes.cHWApiOpControlsTypeEnablingSwitch: opControlType = OpControlsType.EnablingSwitch; break;
                                case (int)HWApiOpControlTypes.cHWApiOpControlsTypeKeyboard: opControlType = OpControlsType.Keyboard; break;
                                case (int)HWApiOpControlTypes.cHWApiOpControlsTypeBuzzer: opControlType = OpControlsType.Buzzer; break;
                                case (int)HWApiOpControlTypes.cHWApiOpControlsTypePushSwitch: opControlType = OpControlsType.PushSwitch; break;
                                default: opControlType = OpControlsType.Unknown; break;
                            }

                            // Each entry gets a new OpControlsInfo carrying the mapped type and
                            // the copied name; entries keep the order in which the DLL listed
                            // them.
                            IOpControlsInfo opControlsInfo = new Implementation.OpControlsInfo(opControlType, name);

                            result.Add(opControlsInfo);
                        }
                        
                    }
                }
            }
            catch (Exception e)
            {
                // The error is traced and null returned, discarding entries already added, so a
                // failure partway through gives no partial list.
                Trace.TraceError("HWApiOpControlsGetAvailableControls failed with: {0}", e.Message);
                return null;
            }
            return result;
        }

        /* Operator controls */
        public static Int32 HWApiOpControlsOpenHelper(string name, ref long handle64)
        {
            // Opens a control by name. In a 64-bit process handle64 goes by reference straight to
            // NativeMethods_x64. Otherwise the 32-bit binding writes an Int32 that is widened into
            // handle64 only on success, so on failure handle64 keeps whatever the caller passed
            // in.
            Int32 result = cHWApiResultNotOk;

            if (Environment.Is64BitProcess)
            {
                result = NativeMethods_x64.HWApiOpControlsOpen(name, ref handle64);
            }
            else
            {
                Int32 handle32 = cHWApiResultNotOk;

                result = NativeMethods.HWApiOpControlsOpen(name, ref handle32);

                // Widening an Int32 to long keeps its value: 17 becomes 17L, which
                // HWApiOpControlsCloseHelper and the other helpers narrow back to 17.
                if (result == cHWApiResultOk) handle64 = handle32;
            }

            return result;
        }

       /* Operator controls */
        public static Int32 HWApiOpControlsCloseHelper(long handle64)
        {
            // Returns the native close status. The 32-bit path narrows handle64 with an Int32
            // cast, so a handle that the open helper widened from Int32 comes back unchanged, e.g.
            // 17L becomes 17.
            Int32 result = cHWApiResultNotOk;

            if (Environment.Is64BitProcess)
            {
                result = NativeMethods_x64.HWApiOpControlsClose(handle64);
            }
            else
            {
                result = NativeMethods.HWApiOpControlsClose((Int32)handle64);
            }

            return result;
        }

        /* Handwheel */
        public static Int32 HWApiOpControlsGetHandwheelInfoHelper(long handle64, ref HWApiOpControlsHandwheelInfo info)
        {
            // Pattern shared by the helpers below: result starts at cHWApiResultOk, but both
            // branches overwrite it, so the value returned is always the native status. The 64-bit
            // branch passes the long handle to NativeMethods_x64; the 32-bit branch narrows it to
            // Int32 for the private binding in this class. The info struct is passed by reference
            // and filled in place.
            Int32 result = cHWApiResultOk;

            if (Environment.Is64BitProcess)
            {
                result = NativeMethods_x64.HWApiOpControlsGetHandwheelInfo(handle64, ref info);
            }
            else
            {
                result = NativeMethods.HWApiOpControlsGetHandwheelInfo((Int32)handle64, ref info);
            }

            return result;
        }

        /* Handwheel */
        public static Int32 HWApiOpControlsReadHandwheelHelper(long handle64, ref HWApiOpControlsHandwheelState state)
        {
            // Fills state.position only; HWApiOpControlsReadHandwheel2Helper also gets the
            // pushbutton position in the same call.
            Int32 result = cHWApiResultOk;

            if (Environment.Is64BitProcess)
            {
                result = NativeMethods_x64.HWApiOpControlsReadHandwheel(handle64, ref state);
            }
            else
            {
                result = NativeMethods.HWApiOpControlsReadHandwheel((Int32)handle64, ref state);
            }

            return result;
        }

        /* Handwheel */
        public static Int32 HWApiOpControlsGetHandwheelInfo2Helper(long handle64, ref HWApiOpControlsHandwheelInfo2 info)
        {
            // Returns the extended handwheel info, whose pushbuttonAvailable byte is greater than
            // 0 when a pushbutton is present.
            Int32 result = cHWApiResultOk;

            if (Environment.Is64BitProcess)
            {
                result = NativeMethods_x64.HWApiOpControlsGetHandwheelInfo2(handle64, ref info);
            }
            else
            {
                result = NativeMethods.HWApiOpControlsGetHandwheelInfo2((Int32)handle64, ref info);
            }

            return result;
        }

        /* Handwheel */
        public static Int32 HWApiOpControlsReadHandwheel2Helper(long handle64, ref HWApiOpControlsHandwheelState2 state)
        {
            // Fills both the handwheel position and the pushbutton position.
            Int32 result = cHWApiResultOk;

            if (Environment.Is64BitProcess)
            {
                result = NativeMethods_x64.HWApiOpControlsReadHandwheel2(handle64, ref state);
            }
            else
            {
                result = NativeMethods.HWApiOpControlsReadHandwheel2((Int32)handle64, ref state);
            }

            return result;
        }

        /* Handwheel */
        public static Int32 HWApiOpControlsWriteHandwheelHelper(long handle64, HWApiOpControlsHandwheelState state)
        {
            // Passes the state by value to whichever binding runs, so nothing is written back into
            // the caller's struct.
            Int32 result = cHWApiResultOk;

            if (Environment.Is64BitProcess)
            {
                result = NativeMethods_x64.HWApiOpControlsWriteHandwheel(handle64, state);
            }
            else
            {
                result = NativeMethods.HWApiOpControlsWriteHandwheel((Int32)handle64, state);
            }

            return result;
        }

        /* Key switch */
        public static Int32 HWApiOpControlsGetKeyswitchInfoHelper(long handle64, ref HWApiOpControlsKeyswitchInfo info)
        {
            // Fills mountLocation and numPositions for a key switch.
            Int32 result = cHWApiResultOk;

            if (Environment.Is64BitProcess)
            {
                result = NativeMethods_x64.HWApiOpControlsGetKeyswitchInfo(handle64, ref info);
            }
            else
            {
                result = NativeMethods.HWApiOpControlsGetKeyswitchInfo((Int32)handle64, ref info);
            }

            return result;
        }

        /* Key switch */
        public static Int32 HWApiOpControlsReadKeyswitchHelper(long handle64, ref HWApiOpControlsKeyswitchState state)
        {
            // Fills the current key switch position.
            Int32 result = cHWApiResultOk;

            if (Environment.Is64BitProcess)
            {
                result = NativeMethods_x64.HWApiOpControlsReadKeyswitch(handle64, ref state);
            }
            else
            {
                result = NativeMethods.HWApiOpControlsReadKeyswitch((Int32)handle64, ref state);
            }

            return result;
        }

        /* Potentiometer */
        public static Int32 HWApiOpControlsGetPotentiometerInfoHelper(long handle64, ref HWApiOpControlsPotentiometerInfo info)
        {
            // Fills mountLocation plus a nested min/max range; the struct is 12 bytes, with the
            // range laid out inline after mountLocation.
            Int32 result = cHWApiResultOk;

            if (Environment.Is64BitProcess)
            {
                result = NativeMethods_x64.HWApiOpControlsGetPotentiometerInfo(handle64, ref info);
            }
            else
            {
                result = NativeMethods.HWApiOpControlsGetPotentiometerInfo((Int32)handle64, ref info);
            }

            return result;
        }

        /* Potentiometer */
        public static Int32 HWApiOpControlsReadPotentiometerHelper(long handle64, ref HWApiOpControlsPotentiometerState state)
        {
            // Fills the current potentiometer position.
            Int32 result = cHWApiResultOk;

            if (Environment.Is64BitProcess)
            {
                result = NativeMethods_x64.HWApiOpControlsReadPotentiometer(handle64, ref state);
            }
            else
            {
                result = NativeMethods.HWApiOpControlsReadPotentiometer((Int32)handle64, ref state);
            }

            return result;
        }

        /* Push switch */
        public static Int32 HWApiOpControlsGetPushswitchInfoHelper(long handle64, ref HWApiOpControlsPushswitchInfo info)
        {
            // Fills mountLocation and the ledAvailable byte, which is greater than 0 when the push
            // switch has an LED.
            Int32 result = cHWApiResultOk;

            if (Environment.Is64BitProcess)
            {
                result = NativeMethods_x64.HWApiOpControlsGetPushswitchInfo(handle64, ref info);
            }
            else
            {
                result = NativeMethods.HWApiOpControlsGetPushswitchInfo((Int32)handle64, ref info);
            }

            return result;
        }

        /* Push switch */
        public static Int32 HWApiOpControlsReadPushswitchHelper(long handle64, ref HWApiOpControlsPushswitchState state)
        {
            // Fills position and ledState in one call.
            Int32 result = cHWApiResultOk;

            if (Environment.Is64BitProcess)
            {
                result = NativeMethods_x64.HWApiOpControlsReadPushswitch(handle64, ref state);
            }
            else
            {
                result = NativeMethods.HWApiOpControlsReadPushswitch((Int32)handle64, ref state);
            }

            return result;
        }

        /* Push switch LED */
        public static Int32 HWApiOpControlsWritePushswitchLEDHelper(long handle64, Int32 ledState)
        {
            // Sends an Int32 LED state for the push switch by value; only the status comes back.
            Int32 result = cHWApiResultOk;

            if (Environment.Is64BitProcess)
            {
                result = NativeMethods_x64.HWApiOpControlsWritePushswitchLED(handle64, ledState);
            }
            else
            {
                result = NativeMethods.HWApiOpControlsWritePushswitchLED((Int32)handle64, ledState);
            }

            return result;
        }

        /* Push button */
        public static Int32 HWApiOpControlsGetPushbuttonInfoHelper(long handle64, ref HWApiOpControlsPushbuttonInfo info)
        {
            // Push button counterpart of the push switch info helper: fills mountLocation and
            // ledAvailable.
            Int32 result = cHWApiResultOk;

            if (Environment.Is64BitProcess)
            {
                result = NativeMethods_x64.HWApiOpControlsGetPushbuttonInfo(handle64, ref info);
            }
            else
            {
                result = NativeMethods.HWApiOpControlsGetPushbuttonInfo((Int32)handle64, ref info);
            }

            return result;
        }

        /* Push button */
        public static Int32 HWApiOpControlsReadPushbuttonHelper(long handle64, ref HWApiOpControlsPushbuttonState state)
        {
            // Fills the push button position and ledState.
            Int32 result = cHWApiResultOk;

            if (Environment.Is64BitProcess)
            {
                result = NativeMethods_x64.HWApiOpControlsReadPushbutton(handle64, ref state);
            }
            else
            {
                result = NativeMethods.HWApiOpControlsReadPushbutton((Int32)handle64, ref state);
            }

            return result;
        }

        /* Push button LED */
        public static Int32 HWApiOpControlsWritePushbuttonLEDHelper(long handle64, Int32 ledState)
        {
            // Sends an Int32 LED state for the push button by value.
            Int32 result = cHWApiResultOk;

            if (Environment.Is64BitProcess)
            {
                result = NativeMethods_x64.HWApiOpControlsWritePushbuttonLED(handle64, ledState);
            }
            else
            {
                result = NativeMethods.HWApiOpControlsWritePushbuttonLED((Int32)handle64, ledState);
            }

            return result;
        }

        /* Enabling switch */
        public static Int32 HWApiOpControlsReadEnablingswitchHelper(long handle64, ref HWApiOpControlsEnablingswitchState state)
        {
            // Fills state.position, which the cHWApiOpControlsEnablingSwitchPosition constants
            // describe as 0 neutral, 1 first step and 2 second step.
            Int32 result = cHWApiResultOk;

            if (Environment.Is64BitProcess)
            {
                result = NativeMethods_x64.HWApiOpControlsReadEnablingswitch(handle64, ref state);
            }
            else
            {
                result = NativeMethods.HWApiOpControlsReadEnablingswitch((Int32)handle64, ref state);
            }

            return result;
        }

        /* Emergency stop */
        public static Int32 HWApiOpControlsReadEmergencystopHelper(long handle64, ref HWApiOpControlsEmergencystopState state)
        {
            // Fills state.position; the cHWApiOpControlsEmergencystopPosition constants describe 0
            // as contact closed and 1 as contact open.
            Int32 result = cHWApiResultOk;

            if (Environment.Is64BitProcess)
            {
                result = NativeMethods_x64.HWApiOpControlsReadEmergencystop(handle64, ref state);
            }
            else
            {
                result = NativeMethods.HWApiOpControlsReadEmergencystop((Int32)handle64, ref state);
            }

            return result;
        }

        /* Rotary switch */
        public static Int32 HWApiOpControlsGetRotaryswitchInfoHelper(long handle64, ref HWApiOpControlsRotaryswitchInfo info)
        {
            // Fills mountLocation and numPositions for a rotary switch.
            Int32 result = cHWApiResultOk;

            if (Environment.Is64BitProcess)
            {
                result = NativeMethods_x64.HWApiOpControlsGetRotaryswitchInfo(handle64, ref info);
            }
            else
            {
                result = NativeMethods.HWApiOpControlsGetRotaryswitchInfo((Int32)handle64, ref info);
            }

            return result;
        }

        /* Rotary switch */
        public static Int32 HWApiOpControlsReadRotaryswitchHelper(long handle64, ref HWApiOpControlsRotaryswitchState state)
        {
            // Fills the current rotary switch position.
            Int32 result = cHWApiResultOk;

            if (Environment.Is64BitProcess)
            {
                result = NativeMethods_x64.HWApiOpControlsReadRotaryswitch(handle64, ref state);
            }
            else
            {
                result = NativeMethods.HWApiOpControlsReadRotaryswitch((Int32)handle64, ref state);
            }

            return result;
        }

        /* Joystick */
        public static Int32 HWApiOpControlsGetJoystickInfoHelper(long handle64, ref HWApiOpControlsJoystickInfo info)
        {
            // Fills mountLocation, numAxes and six min/max ranges, one per axis: 4 + 4 + 6 × 8 =
            // 56 bytes.
            Int32 result = cHWApiResultOk;

            if (Environment.Is64BitProcess)
            {
                result = NativeMethods_x64.HWApiOpControlsGetJoystickInfo(handle64, ref info);
            }
            else
            {
                result = NativeMethods.HWApiOpControlsGetJoystickInfo((Int32)handle64, ref info);
            }

            return result;
        }

        /* Joystick */
        public static Int32 HWApiOpControlsReadJoystickHelper(long handle64, ref HWApiOpControlsJoystickState state)
        {
            // Fills the six-element axes array in state.
            Int32 result = cHWApiResultOk;

            if (Environment.Is64BitProcess)
            {
                result = NativeMethods_x64.HWApiOpControlsReadJoystick(handle64, ref state);
            }
            else
            {
                result = NativeMethods.HWApiOpControlsReadJoystick((Int32)handle64, ref state);
            }

            return result;
        }

        /* Selector switch */
        public static Int32 HWApiOpControlsGetSelectorswitchInfoHelper(long handle64, ref HWApiOpControlsSelectorswitchInfo info)
        {
            // Fills mountLocation and numPositions for a selector switch.
            Int32 result = cHWApiResultOk;

            if (Environment.Is64BitProcess)
            {
                result = NativeMethods_x64.HWApiOpControlsGetSelectorswitchInfo(handle64, ref info);
            }
            else
            {
                result = NativeMethods.HWApiOpControlsGetSelectorswitchInfo((Int32)handle64, ref info);
            }

            return result;
        }

        /* Selector switch */
        public static Int32 HWApiOpControlsReadSelectorswitchHelper(long handle64, ref HWApiOpControlsSelectorswitchState state)
        {
            // Fills the current selector switch position.
            Int32 result = cHWApiResultOk;

            if (Environment.Is64BitProcess)
            {
                result = NativeMethods_x64.HWApiOpControlsReadSelectorswitch(handle64, ref state);
            }
            else
            {
                result = NativeMethods.HWApiOpControlsReadSelectorswitch((Int32)handle64, ref state);
            }

            return result;
        }

        /* Keyboard */
        public static Int32 HWApiOpControlsGetKeyboardInfoHelper(long handle64, ref HWApiOpControlsKeyboardInfo info)
        {
            // Fills numKeys and 128 key-code slots: 4 + 128 × 4 = 516 bytes.
            Int32 result = cHWApiResultOk;

            if (Environment.Is64BitProcess)
            {
                result = NativeMethods_x64.HWApiOpControlsGetKeyboardInfo(handle64, ref info);
            }
            else
            {
                result = NativeMethods.HWApiOpControlsGetKeyboardInfo((Int32)handle64, ref info);
            }

            return result;
        }

        /* Keyboard */
        public static Int32 HWApiOpControlsReadKeyboardHelper(long handle64, ref HWApiOpControlsKeyboardState state)
        {
            // Fills the 16-byte key bitmap in state.keyCode.
            Int32 result = cHWApiResultOk;

            if (Environment.Is64BitProcess)
            {
                result = NativeMethods_x64.HWApiOpControlsReadKeyboard(handle64, ref state);
            }
            else
            {
                result = NativeMethods.HWApiOpControlsReadKeyboard((Int32)handle64, ref state);
            }

            return result;
        }
        /* Keyboard */
        public static Int32 HWApiOpControlsReadKeyboardRawHelper(long handle64, ref HWApiOpControlsKeyboardState state)
        {
            // Same as HWApiOpControlsReadKeyboardHelper, but routed to the raw keyboard binding;
            // the state layout is identical.
            Int32 result = cHWApiResultOk;

            if (Environment.Is64BitProcess)
            {
                result = NativeMethods_x64.HWApiOpControlsReadKeyboardRaw(handle64, ref state);
            }
            else
            {
                result = NativeMethods.HWApiOpControlsReadKeyboardRaw((Int32)handle64, ref state);
            }

            return result;
        }

        /* Buzzer */
        public static Int32 HWApiOpControlsWriteBuzzerHelper(long handle64, HWApiOpControlsBuzzerState buzzerState)
        {
            // Sends a 4-byte buzzer state by value; nothing is written back.
            Int32 result = cHWApiResultOk;

            if (Environment.Is64BitProcess)
            {
                result = NativeMethods_x64.HWApiOpControlsWriteBuzzer(handle64, buzzerState);
            }
            else
            {
                result = NativeMethods.HWApiOpControlsWriteBuzzer((Int32)handle64, buzzerState);
            }

            return result;
        }

        /* Buzzer 2 */
        public static Int32 HWApiOpControlsWriteBuzzer2Helper(long handle64, HWApiOpControlsBuzzerState2 buzzerState)
        {
            // Sends an 8-byte state by value: length followed by frequency.
            Int32 result = cHWApiResultOk;

            if (Environment.Is64BitProcess)
            {
                result = NativeMethods_x64.HWApiOpControlsWriteBuzzer2(handle64, buzzerState);
            }
            else
            {
                result = NativeMethods.HWApiOpControlsWriteBuzzer2((Int32)handle64, buzzerState);
            }

            return result;
        }

       /* Operator control events */
        public static Int32 HWApiOpControlsReadEvent2Helper(long[] handle64List, out long signalledHandle64,
            out HWApiOpControlsReadEvent2Data evtData, Int32 timeoutMs)
        {
            /* Init out values */
            signalledHandle64 = cHWApiResultNotOk;
            // Presetting type to None and timestamp to 0 means that, if the native call leaves
            // evtData untouched, the caller sees a None event.
            evtData = new HWApiOpControlsReadEvent2Data();
            evtData.type = (int)HWApiOpControlEventsTypes.cHWApiOpControlsEventTypeNone;
            evtData.timestamp = 0;

            int result = cHWApiResultOk;

            // The union spans 8 header bytes plus its largest payload at offset 8, the six-Int32
            // joystick state (24 bytes), so the size passed is 32.
            int evtDataBufSize = Marshal.SizeOf(typeof(HWApiOpControlsReadEvent2Data));

            // In a 64-bit process the long handles go as-is, with the array length as the handle
            // count, and signalledHandle64 is passed by reference to NativeMethods_x64.
            if (Environment.Is64BitProcess)
            {
                result = NativeMethods_x64.HWApiOpControlsReadEvent2(handle64List, (uint)handle64List.Length,
                    ref signalledHandle64, ref evtData, (uint)evtDataBufSize, timeoutMs);
            }
            else
            {
                int handle32 = cHWApiResultNotOk;
                // handle64List must not be null, since its Length is read on both paths. Each
                // handle is narrowed into a parallel Int32 array, e.g. {17L, 18L} becomes {17,
                // 18}, keeping the order so the DLL sees the same list.
                int[] handle32List = new int[handle64List.Length];

                for(int i=0; i<handle64List.Length; ++i)
                {
                    handle32List[i] = (int)handle64List[i];
                }
                
                result = NativeMethods.HWApiOpControlsReadEvent2(handle32List, (uint)handle32List.Length, ref handle32, 
                    ref evtData, (uint)evtDataBufSize, timeoutMs);

                // Widened only on success; on any other status signalledHandle64 stays at -1.
                if (result == cHWApiResultOk) signalledHandle64 = handle32;
            }

            return result;
        }

        /* Connection box */
        public static Int32 HWApiConnectionBoxGetEventHelper(Int32 timeoutMs, ref Int32 eventType,
            ref HWApiConnectionBoxGetEventData evtData)
        {
            // Always goes through the binding in this class, with no 32/64-bit branch, since no
            // handle is involved. The buffer size is the whole union: its largest member,
            // disconnectNotPossible, holds two 140-byte device infos, so 280 bytes.
            int evtDataBufSize = Marshal.SizeOf(typeof(HWApiConnectionBoxGetEventData));
            
            return NativeMethods.HWApiConnectionBoxGetEvent(timeoutMs, ref eventType, ref evtData, (uint)evtDataBufSize);
        }

        /* Structs */
        /* TypePltDeviceInfo */
        [StructLayout(LayoutKind.Sequential)]
        public struct TypePltDeviceInfo
        {
            /// <summary>
            /// ByValTStr embeds a fixed 60-character buffer in the struct. With the default ANSI
            /// character set that is 60 bytes, and the managed string is cut at the first null. The
            /// struct totals 60 + 60 + 5 × 4 = 140 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = cTypePltTextLen)]
            public string name;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = cTypePltTextLen)]
            public string serialNumberText;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 ibnTime;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 serialNumber;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 orderNumber;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 hardwareRevision;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 functionVariant;
        }

        /// <summary>
        /// Holds 60 bytes as fifteen UInt32 fields with no reference types, so structs containing
        /// it can be overlapped at FieldOffset(0) in HWApiConnectionBoxGetEventData; an overlapped
        /// string field would stop that type from loading.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct StrPlaceholder60BytesLong
        {
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 int0;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 int1;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 int2;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 int3;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 int4;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 int5;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 int6;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 int7;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 int8;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 int9;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 int10;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 int11;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 int12;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 int13;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 int14;
        }

        /// <summary>
        /// Same 140-byte layout as TypePltDeviceInfo, with each text field replaced by a 60-byte
        /// placeholder, which lets it appear in the connection box event union.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct TypePltDeviceInfoWithPlaceholderStr
        {
            [MarshalAs(UnmanagedType.Struct)]
            public StrPlaceholder60BytesLong name;
            [MarshalAs(UnmanagedType.Struct)]
            public StrPlaceholder60BytesLong serialNumberText;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 ibnTime;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 serialNumber;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 orderNumber;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 hardwareRevision;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 functionVariant;
        }

        /* Operator controls */
        /* HW_API_OP_CONTROLS_INFO */
        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiOpControlsInfo
        {
            /// <summary>
            /// type is the native operator control code mapped by the enumeration helper. name is a
            /// pointer, so an entry is 8 bytes in a 32-bit process and 16 in a 64-bit one after
            /// padding.
            /// </summary>
            public int type;
            public IntPtr name;
        }

        /* HW_API_OP_CONTROLS_INFOS */
        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiOpControlsInfos
        {
            /// <summary>
            /// The enumeration helper never reads beyond 256 entries, even if this count is larger.
            /// </summary>
            public uint noOfOpControlsInfos;
            /// <summary>
            /// ByValArray embeds all 256 entries in the struct, so the marshaler always copies the
            /// full array regardless of the count.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)cHWApiOpControlsMaxInfoEntries)]
            public HWApiOpControlsInfo[] opcontrolsInfo;
        }

        /* Handwheel */
        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiOpControlsHandwheelInfo
        {
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 mountLocation;               // Mount location of the control
            [MarshalAs(UnmanagedType.I4)]
            public UInt32 numNotches;                  // Number of notches (ditent positions) of the handwheel
        }

        /* Push button */
        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiOpControlsHandwheelInfo2
        {
            /// <summary>
            /// mountLocation and numNotches match HWApiOpControlsHandwheelInfo, so the first 8
            /// bytes line up; the extra byte brings the marshaled size to 12.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 mountLocation;                // Mount location of the control
            [MarshalAs(UnmanagedType.I4)]
            public UInt32 numNotches;                   // Number of notches (ditent positions) of the handwheel
            [MarshalAs(UnmanagedType.I1)]
            public byte pushbuttonAvailable;            // If > 0 then pushbutton is available
        }

        /// <summary>
        /// Also occupies offset 8 of the event union as handwheelState, sharing its bytes with the
        /// first field of handwheelEventState.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiOpControlsHandwheelState
        {
            [MarshalAs(UnmanagedType.I4)]
            public Int32 position;                     // Current handwheel position HW_API_OP_CONTROLS_HANDWHEEL_POSITION_xxx
        }

        /* Push button */
        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiOpControlsHandwheelState2
        {
            /// <summary>
            /// 8 bytes: the handwheel position followed by the pushbutton position.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public Int32 position;                      // Current handwheel position HW_API_OP_CONTROLS_HANDWHEEL_POSITION_xxx
            [MarshalAs(UnmanagedType.I4)]
            public Int32 pushbuttonPosition;            // Current pushbutton position HW_API_OP_CONTROLS_PUSHBUTTON_POSITION_xxx
        }

        /* Joystick */
        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiOpControlsJoystickRange
        {
            /// <summary>
            /// One per joystick axis in HWApiOpControlsJoystickInfo; 8 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public Int32 min;
            [MarshalAs(UnmanagedType.I4)]
            public Int32 max;
        }

        /* Joystick */
        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiOpControlsJoystickInfo
        {
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 mountLocation;              // Mount location of the control
            [MarshalAs(UnmanagedType.I4)]
            public Int32 numAxes;                     // Number of axes: 6
            /// <summary>
            /// Six ranges embedded in place, matching cHWApiOpControlsMaxJoystickAxes.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = cHWApiOpControlsMaxJoystickAxes)]
            public HWApiOpControlsJoystickRange[] opcontrolsInfo;
        }

        /// <summary>
        /// The axes array is a reference type, so this struct cannot sit in the explicit-layout
        /// event union; HWApiOpControlsJoystickState2 gives the same 24 bytes as six named fields
        /// for that use.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiOpControlsJoystickState
        {
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = cHWApiOpControlsMaxJoystickAxes)]
            public Int32[] axes;                      // Axes values
        }

        /// <summary>
        /// Six named Int32 fields with the same 24-byte layout as HWApiOpControlsJoystickState,
        /// used as joystickState in the event union.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiOpControlsJoystickState2
        {
            [MarshalAs(UnmanagedType.I4)]
            public Int32 axis0;                      // Axis 0 value
            [MarshalAs(UnmanagedType.I4)]
            public Int32 axis1;                      // Axis 1 value
            [MarshalAs(UnmanagedType.I4)]
            public Int32 axis2;                      // Axis 2 value
            [MarshalAs(UnmanagedType.I4)]
            public Int32 axis3;                      // Axis 3 value
            [MarshalAs(UnmanagedType.I4)]
            public Int32 axis4;                      // Axis 4 value
            [MarshalAs(UnmanagedType.I4)]
            public Int32 axis5;                      // Axis 5 value
        }

        /* Keyboard */
        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiOpControlsKeyboardInfo
        {
            /// <summary>
            /// keyCode is always marshaled at 128 entries, 512 bytes, after this 4-byte count.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public Int32 numKeys;                   /* number of keys */
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = cHWApiOpControlsMaxKeyboardKeys)]
            public UInt32[] keyCode;                /* HW_API_OP_CONTROLS_KEY_CODE_xxx */
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiOpControlsKeyboardState
        {
            /// <summary>
            /// 16 bytes, one bit for each of the 128 possible keys.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = cHWApiOpControlsKeyboardBitmapBytes)]
            public byte[] keyCode;   /* Bitmaps; HW_API_OP_CONTROLS_KEY_CODE_xxx */
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiOpControlsKeyState
        {
            /// <summary>
            /// Three 4-byte fields, 12 bytes in all; used as keyState in the event union for
            /// keyboard events.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public UInt32 keyCode;                  /* key code */
            [MarshalAs(UnmanagedType.I4)]
            public UInt32 keyCodeRaw;               /* raw key code */
            [MarshalAs(UnmanagedType.I4)]
            public Int32 keyState;                  /* cHWApiOpControlsKeyStateReleased or cHWApiOpControlsKeyStatePressed */
        }

        /* Key switch */
        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiOpControlsKeyswitchInfo
        {
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 mountLocation;              // Mount location of the control
            [MarshalAs(UnmanagedType.I4)]
            public Int32 numPositions;                // Number of keyswitch positions
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiOpControlsKeyswitchState
        {
            [MarshalAs(UnmanagedType.I4)]
            public Int32 position;                    // Current keyswitch position
        }

        /* Potentiometer */
        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiOpControlsPotentiometerRange
        {
            /// <summary>
            /// Laid out inline inside HWApiOpControlsPotentiometerInfo; 8 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public Int32 min;                     // Minimum value of the potentiometer
            [MarshalAs(UnmanagedType.I4)]
            public Int32 max;                     // Maximum value of the potentiometer
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiOpControlsPotentiometerInfo
        {
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 mountLocation;          // Mount location of the control
            /// <summary>
            /// Embedded by value right after mountLocation, not as a pointer.
            /// </summary>
            [MarshalAs(UnmanagedType.Struct)]
            public HWApiOpControlsPotentiometerRange range;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiOpControlsPotentiometerState
        {
            [MarshalAs(UnmanagedType.I4)]
            public Int32 position;                // Current potentiometer position
        }

        /* Push switch */
        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiOpControlsPushswitchInfo
        {
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 mountLocation;          // Mount location of the control
            /// <summary>
            /// One byte; sequential layout pads the struct to 8 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.I1)]
            public byte ledAvailable;             // If > 0 then LED is available
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiOpControlsPushswitchState
        {
            /// <summary>
            /// Both fields overlay offset 8 of the event union as pushswitchState.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public Int32 position;                // Current push- switch position
            [MarshalAs(UnmanagedType.I4)]
            public Int32 ledState;                // Current LED state
        }

        /* Push button */
        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiOpControlsPushbuttonInfo
        {
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 mountLocation;          // Mount location of the control
            [MarshalAs(UnmanagedType.I1)]
            public byte ledAvailable;             // If > 0 then LED is available
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiOpControlsPushbuttonState
        {
            /// <summary>
            /// Both fields overlay offset 8 of the event union as pushbuttonState.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public Int32 position;                // Current push-button position
            [MarshalAs(UnmanagedType.I4)]
            public Int32 ledState;                // Current LED state
        }

        /* Emergency stop */
        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiOpControlsEmergencystopState
        {
            [MarshalAs(UnmanagedType.I4)]
            public Int32 position;                // Current emergency-stop position
        }

        /* Enabling switch */
        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiOpControlsEnablingswitchState
        {
            [MarshalAs(UnmanagedType.I4)]
            public Int32 position;                // Current enabling- switch position
        }

        // Union HWApiOpControlsReadEvent2Data;
        [StructLayout(LayoutKind.Explicit)]
        public struct HWApiOpControlsReadEvent2Data
        {
            /* Generic part */
            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.I4)]
            public Int32 type;                                                          /* Operator control type of the event */
            /// <summary>
            /// type at offset 0 and timestamp at offset 4 form the union's header. Every payload
            /// member starts at offset 8 and shares the same bytes, so only the member matching
            /// type holds meaningful data. timestamp is a uint of milliseconds and wraps after 2^32
            /// ms, about 49.7 days.
            /// </summary>
            [FieldOffset(4)]
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 timestamp;                                                    /* milli-seconds since start */

            /* Control specific part */
            [FieldOffset(8)]
            [MarshalAs(UnmanagedType.Struct)]
            public HWApiOpControlsJoystickState2 joystickState;                         /* Joystick */
            /// <summary>
            /// handwheelState and handwheelEventState both begin at offset 8, so position reads the
            /// same bytes in either; only the event form adds the source flags.
            /// </summary>
            [FieldOffset(8)]
            [MarshalAs(UnmanagedType.Struct)]
            public HWApiOpControlsHandwheelState handwheelState;                        /* Handwheel */
            [FieldOffset(8)]
            [MarshalAs(UnmanagedType.Struct)]
            public HWApiOpControlsHandwheelEventState handwheelEventState;              /* Handwheel */
            [FieldOffset(8)]
            [MarshalAs(UnmanagedType.Struct)]
            public HWApiOpControlsKeyswitchState keyswitchState;                        /* Key switch */
            [FieldOffset(8)]
            [MarshalAs(UnmanagedType.Struct)]
            public HWApiOpControlsPushbuttonState pushbuttonState;                      /* Push button */
            [FieldOffset(8)]
            [MarshalAs(UnmanagedType.Struct)]
            public HWApiOpControlsPushswitchState pushswitchState;                      /* Push switch */
            [FieldOffset(8)]
            [MarshalAs(UnmanagedType.Struct)]
            public HWApiOpControlsPotentiometerState potentiometerState;                /* Potentiometer */
            [FieldOffset(8)]
            [MarshalAs(UnmanagedType.Struct)]
            public HWApiOpControlsEmergencystopState emergencystopState;  /* Emergency stop */
            [FieldOffset(8)]
            [MarshalAs(UnmanagedType.Struct)]
            public HWApiOpControlsEnablingswitchState enablingswitchState;              /* Enabling switch */
            [FieldOffset(8)]
            [MarshalAs(UnmanagedType.Struct)]
            public HWApiOpControlsRotaryswitchState rotaryswitchState;                  /* Rotary switch */
            [FieldOffset(8)]
            [MarshalAs(UnmanagedType.Struct)]
            public HWApiOpControlsSelectorswitchState selectorswitchState;              /* Selector switch */
            /// <summary>
            /// keyState (12 bytes) overlaps the first three Int32 fields of joystickState.
            /// </summary>
            [FieldOffset(8)]
            [MarshalAs(UnmanagedType.Struct)]
            public HWApiOpControlsKeyState keyState;                                    /* Keyboard */
        }

        /* Rotary switch */
        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiOpControlsRotaryswitchInfo
        {
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 mountLocation;              // Mount location of the control
            [MarshalAs(UnmanagedType.I4)]
            public Int32 numPositions;                // Number of keyswitch positions
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiOpControlsRotaryswitchState
        {
            [MarshalAs(UnmanagedType.I4)]
            public Int32 position;                    // Current rotary-switch position
        }

        /* Selector switch */
        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiOpControlsSelectorswitchInfo
        {
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 mountLocation;              // Mount location of the control
            [MarshalAs(UnmanagedType.I4)]
            public Int32 numPositions;                // Number of keyswitch positions
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiOpControlsSelectorswitchState
        {
            [MarshalAs(UnmanagedType.I4)]
            public Int32 position;                    // Current selector-switch position
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiOpControlsEnablingSwitchEventData
        {
            [MarshalAs(UnmanagedType.I4)]
            public Int32 position;                      // Enabling switch
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiOpControlsEmergencyStopEventData
        {
            [MarshalAs(UnmanagedType.I4)]
            public Int32 position;                      // Emergency stop
        }

        /// <summary>
        /// source is a bit set: cHWApiEventSourceFlagHandwheel is 1 and
        /// cHWApiEventSourceFlagPushbutton is 2, so a value of 3 means both triggered the event.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiOpControlsHandwheelEventState               /* updated handwheel state */
        {
            [MarshalAs(UnmanagedType.I4)]
            public Int32 position;                                     /* preferred position */
            [MarshalAs(UnmanagedType.I4)]
            public Int32 source;                                       /* what triggered action HW_API_EVENT_SOURCE_FLAG_HANDWHEEL | HW_API_EVENT_SOURCE_FLAG_PUSHBUTTON */
        }

        // union HWApiOpControlsBuzzerState;
        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiOpControlsBuzzerState
        {
            /// <summary>
            /// 4 bytes, passed by value to HWApiOpControlsWriteBuzzer.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public int length;                         /* length of buzz in ms; 0 if turned off */
        }

        // union HWApiOpControlsBuzzerState2;
        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiOpControlsBuzzerState2
        {
            /// <summary>
            /// 8 bytes, passed by value to HWApiOpControlsWriteBuzzer2.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public int length;                         /* length of buzz in ms; 0 if turned off */
            [MarshalAs(UnmanagedType.I4)]
            public int freq;                           /* frequency of buzz in Hz */
        }

        /* Diagnosis */
        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiDiagBatteryStatus
        {
            /// <summary>
            /// Five 4-byte fields, 20 bytes in all; acLineStatus uses the
            /// HWApiDiagBatteryAcLineStatus values and chargeStatus the
            /// HWApiDiagBatteryChargeStatus values.
            /// </summary>
            [MarshalAs(UnmanagedType.I4)]
            public int acLineStatus;           /* Online (1) if AC adapter is connected to controller */
            [MarshalAs(UnmanagedType.I4)]
            public int chargeStatus;           /* Charge status indicating the relative amount of */
                                                /* charge left in the batteries if device is on AC power */
            [MarshalAs(UnmanagedType.U4)]
            public uint addInfoFlags;          /* Additional information about the battery status */
                                                /* HW_API_DIAG_BATTERY_STATUS_ADD_INFO_FLAG_XXX */
            [MarshalAs(UnmanagedType.I4)]
            public int lifePercent;            /* Remaining battery percentage. Unknown (-1) if not known */
            [MarshalAs(UnmanagedType.I4)]
            public int lifeTime;               /* Remaining battery lifetime in minutes. Unknown (-1) if not known */
                                                /* or not applicable */
        }

        /* Connection box */
        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiConnectionBoxAddressChangedEventData
        {
            /// <summary>
            /// 4-byte payload for the address-changed event.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public uint address;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiConnectionBoxDetectedEventData
        {
            /// <summary>
            /// A single 140-byte device info.
            /// </summary>
            [MarshalAs(UnmanagedType.Struct)]
            public TypePltDeviceInfoWithPlaceholderStr detectedDeviceInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiConnectionBoxConnectPossibleEventData
        {
            /// <summary>
            /// A 4-byte address followed by a 140-byte device info: 144 bytes.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public uint address;
            [MarshalAs(UnmanagedType.Struct)]
            public TypePltDeviceInfoWithPlaceholderStr detectedDeviceInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiConnectionBoxConnectNotPossibleEventData
        {
            [MarshalAs(UnmanagedType.Struct)]
            public TypePltDeviceInfoWithPlaceholderStr detectedDeviceInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiConnectionBoxConnectedEventData
        {
            /// <summary>
            /// Same 144-byte shape as the connect-possible payload: address, then device info.
            /// </summary>
            [MarshalAs(UnmanagedType.U4)]
            public uint address;
            [MarshalAs(UnmanagedType.Struct)]
            public TypePltDeviceInfoWithPlaceholderStr deviceInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiConnectionBoxDisconnectPossibleEventData
        {
            /// <summary>
            /// A single 140-byte device info.
            /// </summary>
            [MarshalAs(UnmanagedType.Struct)]
            public TypePltDeviceInfoWithPlaceholderStr deviceInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiConnectionBoxDisconnectNotPossibleEventData
        {
            /// <summary>
            /// Two device infos back to back, 280 bytes: the largest member of
            /// HWApiConnectionBoxGetEventData, and so the size of the union.
            /// </summary>
            [MarshalAs(UnmanagedType.Struct)]
            public TypePltDeviceInfoWithPlaceholderStr detectedDeviceInfo;
            [MarshalAs(UnmanagedType.Struct)]
            public TypePltDeviceInfoWithPlaceholderStr deviceInfo;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiConnectionBoxWalUpdateEventData
        {
            /// <summary>
            /// A double then an Int32: 12 bytes of data, padded to 16 because the double needs
            /// 8-byte alignment.
            /// </summary>
            [MarshalAs(UnmanagedType.R8)]
            public double distance;
            [MarshalAs(UnmanagedType.I4)]
            public Int32 zone;
        }

        // Union HWApiConnectionBoxGetEventData;
        [StructLayout(LayoutKind.Explicit)]
        public struct HWApiConnectionBoxGetEventData
        {
            /// <summary>
            /// All members start at offset 0 with no tag field, so which one is valid comes only
            /// from the eventType returned alongside it.
            /// </summary>
            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.Struct)]
            public HWApiConnectionBoxAddressChangedEventData addressChanged;                // cASD - case address sensor detected
            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.Struct)]
            public HWApiConnectionBoxDetectedEventData detected;                            // cPD - plug detected
            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.Struct)]
            public HWApiConnectionBoxConnectPossibleEventData connectPossible;              // cCPAM - connect to plug is now possible
            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.Struct)]
            public HWApiConnectionBoxConnectNotPossibleEventData connectNotPossible;        // cCNPAM - connect to plug is not yet possible
            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.Struct)]
            public HWApiConnectionBoxConnectedEventData connected;                          // cCS - connection to plug is established
            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.Struct)]
            public HWApiConnectionBoxDisconnectPossibleEventData disconnectPossible;        // cDPAM - disconnect from plug is now possible
            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.Struct)]
            public HWApiConnectionBoxDisconnectNotPossibleEventData disconnectNotPossible;  // cDNPAM - disconnect from plug is not yet possible
            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.Struct)]
            public HWApiConnectionBoxWalUpdateEventData walUpdate;  
        }

        /* RFID */
        [StructLayout(LayoutKind.Sequential)]
        public struct HWApiRFIDUid
        {
            /// <summary>
            /// Eight separate byte fields rather than an array, so the struct is blittable and 8
            /// bytes long, matching cRFIDUidLen; b0 holds the first byte the DLL writes.
            /// </summary>
            public byte b0;
            public byte b1;
            public byte b2;
            public byte b3;
            public byte b4;
            public byte b5;
            public byte b6;
            public byte b7;
        }
    }
}
