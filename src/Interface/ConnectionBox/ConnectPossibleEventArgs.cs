/*
 * Event data pairing a detected serial number string with an unsigned address.
 */
using System;

namespace Talteto.HWApi.Interface.ConnectionBox
{
  public class ConnectPossibleEventArgs : EventArgs
  {
    public string DetectedSerialNumber { get; set; }
    public uint Address { get; set; }
  }
}
