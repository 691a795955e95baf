/*
 * Concrete ConnectionBoxInfo with settable properties: connection flag, serial number as number
 * and as text, and address.
 */
using Talteto.HWApi.Interface.ConnectionBox;

namespace Talteto.HWApi.Implementation
{
  class ConnectionBoxInfoImpl : ConnectionBoxInfo
  {
    public bool Connected { get; set; }
    public uint SerialNumber { get; set; }
    public string SerialNumberText { get; set; }
    public uint Address { get; set; }
  }
}
