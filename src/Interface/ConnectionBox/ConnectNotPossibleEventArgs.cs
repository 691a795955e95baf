/*
 * Event data holding only a detected serial number string, with no address.
 */
using System;

namespace Talteto.HWApi.Interface.ConnectionBox
{
  public class ConnectNotPossibleEventArgs : EventArgs
  {
    public string DetectedSerialNumber { get; set; }
  }
}
