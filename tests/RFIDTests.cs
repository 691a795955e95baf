/*
 * Tests the RFID reader reached through the IHWApi2 view of HWApi.Get(), setting simulated card,
 * LED and reader state with Device.Simulate command strings and checking what the reader reports.
 * They cover the card UID and its absence, bounds and argument checks on the user data area,
 * switching the LED, and card attach and detach events, including that a disposed reader raises
 * none.
 */
using System;
using Talteto.HWApi.Implementation;
using Talteto.HWApi.Interface;
using Talteto.HWApi.Interface.OpControls;
using Talteto.HWApi.Interface.RFID;
using Xunit;

namespace Talteto.HWApi.Tests
{
    public class RFIDTests
    {
        /// <summary>
        /// Evaluated on every access, so each use goes through HWApi.Get() again instead of holding
        /// a reader in the test class.
        /// </summary>
        private static IRFID RFID => ((IHWApi2)HWApi.Get()).RFID;

        [Fact]
        public void AvailableAndUidOfTheCard()
        {
            Assert.True(RFID.IsAvailable);
            Device.Simulate("card 04A1B2C3D4E5F607");
            Assert.Equal(new byte[] { 0x04, 0xA1, 0xB2, 0xC3, 0xD4, 0xE5, 0xF6, 0x07 }, RFID.Uid);

            Device.Simulate("card none");
            Assert.Throws<NativeAccessException>(() => RFID.Uid);
        }

        [Fact]
        public void UserDataWriteThenReadAndItsErrors()
        {
            Device.Simulate("card 0102030405060708");
            Assert.Equal(64, RFID.UserDataSize);

            RFID.WriteUserData(new byte[] { 1, 2, 3, 4 }, 10, 4);
            var buffer = new byte[6];
            // Writing 1, 2, 3, 4 at offset 10 and reading 6 bytes from offset 9 covers positions 9
            // to 14, so the buffer gets the untouched byte at 9, the four written bytes, then the
            // untouched byte at 14.
            Assert.Equal(6, RFID.ReadUserData(buffer, 9, 6));
            Assert.Equal(new byte[] { 0, 1, 2, 3, 4, 0 }, buffer);

            Assert.Throws<ArgumentNullException>(() => RFID.ReadUserData(null, 0, 1));
            Assert.Throws<ArgumentOutOfRangeException>(() => RFID.WriteUserData(buffer, -1, 1));
            // Count 7 exceeds the 6-byte buffer, so the reader rejects the arguments before any
            // device access.
            Assert.Throws<ArgumentOutOfRangeException>(() => RFID.ReadUserData(buffer, 0, 7));
            // Offset 60 plus count 6 reaches 66, past the 64-byte user area, so the failure comes
            // from the native layer, not from argument checks.
            Assert.Throws<NativeAccessException>(() => RFID.ReadUserData(buffer, 60, 6));
            Assert.Throws<NativeAccessException>(() => RFID.WriteUserData(buffer, 60, 6));
        }

        [Fact]
        public void SetLedStateOnAndOff()
        {
            RFID.SetLedState(0, LedState.On);
            Assert.Equal("1", Device.Simulate("rfidled"));
            RFID.SetLedState(0, LedState.Off);
            Assert.Equal("0", Device.Simulate("rfidled"));
            Assert.Throws<ArgumentOutOfRangeException>(() => RFID.SetLedState(0, LedState.Blink));
        }

        [Fact]
        public void StateChangedOnCardAttachedAndDetached()
        {
            Device.Simulate("card none");
            var events = new Events<RFIDEvent>();
            RFID.StateChanged += events.Add;
            events.Drain();
            // a disposed reader gets no more events
            var disposedRFID = (IRFID)Activator.CreateInstance(typeof(HWApi).Assembly.GetType("Talteto.HWApi.Implementation.RFID"));
            var ofDisposedRFID = new Events<RFIDEvent>();
            disposedRFID.StateChanged += ofDisposedRFID.Add;
            disposedRFID.Dispose();

            Device.Simulate("card 1112131415161718");
            Assert.Equal(RFIDEventType.CardAttached, events.WaitFor(e => true).Type);
            Device.Simulate("card none");
            Assert.Equal(RFIDEventType.CardDetached, events.WaitFor(e => true).Type);

            // Unsubscribes so this test's collector gets no events from card changes in later
            // tests.
            RFID.StateChanged -= events.Add;
            // The disposed instance had a handler attached through both card changes above, yet
            // must have collected nothing.
            Assert.Equal(0, ofDisposedRFID.Count);
        }
    }
}
