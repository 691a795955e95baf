/*
 * Drives the connection box through the simulated device. Each test sends text commands with
 * Device.Simulate and then checks the state or the events of the single box that HWApi.Get()
 * returns. That box is shared across tests, which run one at a time. So most tests end by plugging
 * CB-98765 with serial 98765 at address 3 again, leaving a known state behind. Events are gathered
 * per handler with Events<T>, and WaitFor discards non-matching events for up to 10 s.
 */
using System;
using Talteto.HWApi.Implementation;
using Talteto.HWApi.Interface.ConnectionBox;
using Xunit;

namespace Talteto.HWApi.Tests
{
    public class ConnectionBoxTests
    {
        /// <summary>
        /// The cast throws if the implementation lacks IConnectionBox2, which would fail every test
        /// here at once.
        /// </summary>
        private static IConnectionBox2 Box => (IConnectionBox2)HWApi.Get().ConnectionBox;

        [Fact]
        public void InfoPluggedAndUnplugged()
        {
            // The command gives text, serial and address: the assertion below reads back text
            // CB-1001, serial 1001 and address 5.
            Device.Simulate("box plug CB-1001 1001 5");
            var info = Box.GetInfo();
            // GetInfo and the Info property must agree about the same plug command.
            Assert.Equal((true, 1001u, "CB-1001", 5u), (info.Connected, info.SerialNumber, info.SerialNumberText, info.Address));
            Assert.Equal((true, "CB-1001", 5u), (Box.Info.IsConnected, Box.Info.SerialNumber, Box.Info.Address));
            Assert.True(((IConnectionBox3)Box).Info.IsConnected);

            Device.Simulate("box unplug");
            info = Box.GetInfo();
            // After an unplug, serial and address read as zero rather than keeping the last
            // plugged values.
            Assert.Equal((false, 0u, 0u), (info.Connected, info.SerialNumber, info.Address));
            Assert.False(Box.Info.IsConnected);
            Device.Simulate("box plug CB-98765 98765 3");
        }

        [Fact]
        public void WorkAreaDistanceAndZone()
        {
            // Distance 2.25 with zone code 2 reads back as Warning, and code 3 below reads back as
            // Alarm.
            Device.Simulate("box workarea 2.25 2");
            Assert.Equal((2.25, ConnectionBoxWorkAreaZone.Warning), (Box.WorkArea.Distance, Box.WorkArea.Zone));
            Device.Simulate("box workarea 0.5 3");
            Assert.Equal(ConnectionBoxWorkAreaZone.Alarm, ((IConnectionBox3)Box).WorkArea.Zone);
        }

        [Fact]
        public void StateChangedOnPlugAddressAndUnplug()
        {
            var events = new Events<ConnectionBoxInfo>();
            // The handler is subscribed before the plug so that the plug's state changes are
            // caught.
            Box.StateChanged += events.Add;

            Device.Simulate("box plug CB-2002 2002 6");
            // WaitFor skips state changes that don't match, so earlier events of the plug cannot
            // satisfy it.
            var e = events.WaitFor(info => info.Connected && info.Address == 6);
            Assert.Equal((2002u, "CB-2002"), (e.SerialNumber, e.SerialNumberText));

            // a handler that unsubscribes itself inside its callback leaves the next one served,
            // and a disposed wrapper gets no more events
            ConnectionBoxEventHandler once = null;
            // The handler removes itself inside its own callback, and afterOnce, added after it,
            // must still get the address change.
            once = (sender, info) => Box.StateChanged -= once;
            Box.StateChanged += once;
            var afterOnce = new Events<ConnectionBoxInfo>();
            Box.StateChanged += afterOnce.Add;
            // Creates a separate box through its internal type, so that disposal can be tested
            // without disposing the shared one.
            var disposedBox = (IConnectionBox)Activator.CreateInstance(typeof(HWApi).Assembly.GetType("Talteto.HWApi.Implementation.ConnectionBox"));
            var ofDisposedBox = new Events<ConnectionBoxInfo>();
            disposedBox.StateChanged += ofDisposedBox.Add;
            disposedBox.Dispose();

            Device.Simulate("box address 7");
            // The address change keeps serial 2002 from the earlier plug.
            events.WaitFor(info => info.Connected && info.Address == 7 && info.SerialNumber == 2002);
            afterOnce.WaitFor(info => info.Address == 7);
            Device.Simulate("box unplug");
            events.WaitFor(info => !info.Connected);

            Box.StateChanged -= events.Add;
            Box.StateChanged -= afterOnce.Add;
            // This is checked only after the other handlers got the later events, which gives any
            // event for the disposed box time to arrive.
            Assert.Equal(0, ofDisposedBox.Count);
            Device.Simulate("box plug CB-98765 98765 3");
        }

        [Fact]
        public void ConnectDisconnectAndCancelReachTheDevice()
        {
            Box.Connect();
            // "box command" replies with the last command code the device saw: 1 after Connect, 2
            // after Disconnect, 3 after Cancel.
            Assert.Equal("1", Device.Simulate("box command"));
            Box.Disconnect();
            Assert.Equal("2", Device.Simulate("box command"));
            Box.Cancel();
            Assert.Equal("3", Device.Simulate("box command"));

            Device.Simulate("box unplug");
            // With no box plugged, Connect throws NativeAccessException.
            Assert.Throws<NativeAccessException>(() => Box.Connect());
            Device.Simulate("box plug CB-98765 98765 3");
        }

        [Fact]
        public void EventsCarryTheirData()
        {
            Device.Simulate("box plug CB-707 707 4");
            var addressChanged = new Events<AddressChangedEventArgs>();
            var detected = new Events<DetectedEventArgs>();
            var notDetected = new Events<EventArgs>();
            var connectPossible = new Events<ConnectPossibleEventArgs>();
            var connectNotPossible = new Events<ConnectNotPossibleEventArgs>();
            var connected = new Events<ConnectedEventArgs>();
            var disconnectPossible = new Events<DisconnectPossibleEventArgs>();
            var disconnectNotPossible = new Events<DisconnectNotPossibleEventArgs>();
            var walUpdate = new Events<WalEventArgs>();
            Box.AddressChanged += addressChanged.Add;
            Box.Detected += detected.Add;
            Box.NotDetected += notDetected.Add;
            Box.ConnectPossible += connectPossible.Add;
            Box.ConnectNotPossible += connectNotPossible.Add;
            Box.Connected += connected.Add;
            Box.DisconnectPossible += disconnectPossible.Add;
            Box.DisconnectNotPossible += disconnectNotPossible.Add;
            ((IConnectionBox3)Box).WalUpdate += walUpdate.Add;
            // Without this, an older NotDetected event would satisfy the WaitFor below, whose
            // match accepts any event.
            notDetected.Drain();

            // Event types 1 to 9 each raise one of the nine handlers. Each handler has its own
            // queue, so the waits below do not depend on the order.
            for (int type = 1; type <= 9; type++)
            {
                Device.Simulate("box event " + type);
            }
            // Address 4 and serial "707" come from the plug command at the start of this test.
            addressChanged.WaitFor(e => e.Address == 4);
            detected.WaitFor(e => e.SerialNumber == "707");
            notDetected.WaitFor(e => true);
            connectPossible.WaitFor(e => e.Address == 4 && e.DetectedSerialNumber == "707");
            connectNotPossible.WaitFor(e => e.DetectedSerialNumber == "707");
            connected.WaitFor(e => e.Address == 4 && e.SerialNumber == "707");
            disconnectPossible.WaitFor(e => e.SerialNumber == "707");
            disconnectNotPossible.WaitFor(e => e.SerialNumber == "707" && e.DetectedSerialNumber == "707");
            Device.Simulate("box workarea 3.5 1");
            // Zone code 1 reads back as Normal.
            walUpdate.WaitFor(e => e.Distance == 3.5 && e.Zone == ConnectionBoxWorkAreaZone.Normal);

            Box.AddressChanged -= addressChanged.Add;
            Box.Detected -= detected.Add;
            Box.NotDetected -= notDetected.Add;
            Box.ConnectPossible -= connectPossible.Add;
            Box.ConnectNotPossible -= connectNotPossible.Add;
            Box.Connected -= connected.Add;
            Box.DisconnectPossible -= disconnectPossible.Add;
            Box.DisconnectNotPossible -= disconnectNotPossible.Add;
            ((IConnectionBox3)Box).WalUpdate -= walUpdate.Add;
            Device.Simulate("box plug CB-98765 98765 3");
        }
    }
}
