/*
 * Event data with two independent strings, SerialNumber and DetectedSerialNumber, set separately.
 */
using System;

namespace Talteto.HWApi.Interface.ConnectionBox
{
  public class DisconnectNotPossibleEventArgs : EventArgs
  {
    public string SerialNumber { get; set; }
    public string DetectedSerialNumber { get; set; }
  }
}
