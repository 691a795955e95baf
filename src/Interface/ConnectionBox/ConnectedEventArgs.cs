/*
 * Event data pairing a serial number string with an unsigned address value.
 */
using System;

namespace Talteto.HWApi.Interface.ConnectionBox
{
  public class ConnectedEventArgs : EventArgs
  {
    public string SerialNumber { get; set; }
    public uint Address { get; set; }
  }
}
