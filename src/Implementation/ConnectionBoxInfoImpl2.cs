/*
 * Settable IConnectionBoxInfo holding an address, a serial number as text, and the connection
 * state.
 */
using Talteto.HWApi.Interface.ConnectionBox;

namespace Talteto.HWApi.Implementation
{
  class ConnectionBoxInfoImpl2 : IConnectionBoxInfo
  {
    public uint Address { get; set; }
    public string SerialNumber { get; set; }
    public bool IsConnected { get; set; }

  }
}
