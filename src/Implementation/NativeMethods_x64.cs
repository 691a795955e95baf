/*
 * Declares the native operator-control entries for a 64-bit process. Each entry uses cdecl and
 * returns an Int32 status, which OpControlsBase treats as failure when nonzero.
 * HWApiOpControlsOpen writes the handle into a long, and the caller keeps it. That handle then
 * goes by value to the Get...Info, Read... and Write... calls and to HWApiOpControlsReadEvent2,
 * until HWApiOpControlsClose ends it. So Open must come before any other call on a control, and
 * Close must come last. The info and state structs come from NativeMethods through the static
 * using. The ref ones are filled by the native side, and the by-value ones are only input.
 */
using System;
using System.Runtime.InteropServices;

using static Talteto.HWApi.Implementation.NativeMethods;

namespace Talteto.HWApi.Implementation
{
    /// <summary>
    /// P/Invoke declarations of HWApi.dll for a 64-bit process: the handles are 64 bit wide.
    /// Called by the ...Helper methods of NativeMethods when Environment.Is64BitProcess is set.
    /// </summary>
    internal static class NativeMethods_x64
    {
        /* Operator controls */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiOpControlsOpen([MarshalAs(UnmanagedType.LPStr)] string name, ref long handle64);

        /// <summary>
        /// OpControlsBase.Dispose calls this only while its handle differs from cHWApiResultNotOk.
        /// It traces a nonzero status and then resets the handle either way, so a failed close is
        /// not tried again.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiOpControlsClose(long handle64);

        /* Handwheel */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiOpControlsGetHandwheelInfo(long handle64, ref HWApiOpControlsHandwheelInfo info);

        /// <summary>
        /// The result comes back through the ref struct, and the Int32 return carries only the
        /// status. Callers should read the struct only after a zero status.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiOpControlsReadHandwheel(long handle64, ref HWApiOpControlsHandwheelState state);

        /// <summary>
        /// The second info variant has its own struct type and pairs with
        /// HWApiOpControlsReadHandwheel2. Each signature marshals only its own struct, so the two
        /// variants' structs cannot be swapped.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiOpControlsGetHandwheelInfo2(long handle64, ref HWApiOpControlsHandwheelInfo2 info);

        /// <summary>
        /// Fills HWApiOpControlsHandwheelState2, which is a different struct from the one
        /// HWApiOpControlsReadHandwheel fills.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiOpControlsReadHandwheel2(long handle64, ref HWApiOpControlsHandwheelState2 state);

        /// <summary>
        /// Unlike the read calls, the state goes by value here. It is marshaled to the native side
        /// as input only, and nothing is written back into the caller's struct.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiOpControlsWriteHandwheel(long handle64, HWApiOpControlsHandwheelState state);

        /* Key switch */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiOpControlsGetKeyswitchInfo(long handle64, ref HWApiOpControlsKeyswitchInfo info);

        /// <summary>
        /// This class declares no write entry for the key switch, potentiometer, rotary switch or
        /// selector switch, so through it these controls can only be read.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiOpControlsReadKeyswitch(long handle64, ref HWApiOpControlsKeyswitchState state);

        /* Potentiometer */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiOpControlsGetPotentiometerInfo(long handle64, ref HWApiOpControlsPotentiometerInfo info);

        /// <summary>
        /// The info call and the read call take separate structs, so a caller that needs both must
        /// make both calls on the same handle.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiOpControlsReadPotentiometer(long handle64, ref HWApiOpControlsPotentiometerState state);

        /* Push switch */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiOpControlsGetPushswitchInfo(long handle64, ref HWApiOpControlsPushswitchInfo info);

        /// <summary>
        /// Reads only the switch state. The switch's LED is written through
        /// HWApiOpControlsWritePushswitchLED, which takes the LED state as a plain int.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiOpControlsReadPushswitch(long handle64, ref HWApiOpControlsPushswitchState state);

        /* Push switch LED */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiOpControlsWritePushswitchLED(long handle64, int ledState);

        /* Push button */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiOpControlsGetPushbuttonInfo(long handle64, ref HWApiOpControlsPushbuttonInfo info);

        /// <summary>
        /// Works the same way as the push switch: the state is read here, and the LED is set
        /// through HWApiOpControlsWritePushbuttonLED with an int.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiOpControlsReadPushbutton(long handle64, ref HWApiOpControlsPushbuttonState state);

        /* Push button LED */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiOpControlsWritePushbuttonLED(long handle64, int ledState);

        /* Enabling switch */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiOpControlsReadEnablingswitch(long handle64, ref HWApiOpControlsEnablingswitchState state);

        /* Emergency stop */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiOpControlsReadEmergencystop(long handle64, ref HWApiOpControlsEmergencystopState state);

        /* Rotary switch */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiOpControlsGetRotaryswitchInfo(long handle64, ref HWApiOpControlsRotaryswitchInfo info);

        /// <summary>
        /// Same pattern as the other reads: status as the return value, state in the ref struct.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiOpControlsReadRotaryswitch(long handle64, ref HWApiOpControlsRotaryswitchState state);

        /* Joystick */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiOpControlsGetJoystickInfo(long handle64, ref HWApiOpControlsJoystickInfo info);

        /// <summary>
        /// Reads the joystick state into the ref struct; the handle goes by value as a 64-bit long.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiOpControlsReadJoystick(long handle64, ref HWApiOpControlsJoystickState state);

        /* Selector switch */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiOpControlsGetSelectorswitchInfo(long handle64, ref HWApiOpControlsSelectorswitchInfo info);

        /// <summary>
        /// Same pattern as the rotary switch read, with the selector switch's own state struct.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiOpControlsReadSelectorswitch(long handle64, ref HWApiOpControlsSelectorswitchState state);

        /* Keyboard */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiOpControlsGetKeyboardInfo(long handle64, ref HWApiOpControlsKeyboardInfo info);

        /// <summary>
        /// Shares HWApiOpControlsKeyboardState with HWApiOpControlsReadKeyboardRaw, so one struct
        /// type receives the results of both entries.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiOpControlsReadKeyboard(long handle64, ref HWApiOpControlsKeyboardState state);

        /// <summary>
        /// The raw variant has the same signature as HWApiOpControlsReadKeyboard and differs only
        /// in the native entry point it binds to.
        /// </summary>
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiOpControlsReadKeyboardRaw(long handle64, ref HWApiOpControlsKeyboardState state);

        /* Buzzer */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiOpControlsWriteBuzzer(long handle64, HWApiOpControlsBuzzerState buzzerState);

        /* Buzzer 2 */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiOpControlsWriteBuzzer2(long handle64, HWApiOpControlsBuzzerState2 buzzerState);

        /* Operator control events */
        [DllImport(HWApiDllName, CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.I4)]
        public static extern Int32 HWApiOpControlsReadEvent2(long[] handle64List, uint numHandles, ref long handle64,
            ref HWApiOpControlsReadEvent2Data evtData, uint evtDataBufSize, int timeoutMs);
    }
}
