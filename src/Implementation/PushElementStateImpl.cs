/*
 * Settable holder for a push element's position and LED state.
 */
using Talteto.HWApi.Interface.OpControls;

namespace Talteto.HWApi.Implementation
{
    internal class PushElementStateImpl : PushElementState
    {
        public int Position { get; set; }
        public LedState LedState { get; set; }
    }
}
