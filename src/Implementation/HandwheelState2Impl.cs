/*
 * Settable data holder for a handwheel position and its pushbutton position.
 */
using Talteto.HWApi.Interface.OpControls;

namespace Talteto.HWApi.Implementation
{
    internal class HandwheelState2Impl : HandwheelState2
    {
        public int Position { get; set; }
        public int PushbuttonPosition { get; set; }
    }
}
