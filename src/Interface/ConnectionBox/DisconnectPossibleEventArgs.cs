/*
 * Event data carrying one serial number string and no other fields.
 */
using System;

namespace Talteto.HWApi.Interface.ConnectionBox
{
  public class DisconnectPossibleEventArgs : EventArgs
  {
    public string SerialNumber { get; set; }
  }
}
