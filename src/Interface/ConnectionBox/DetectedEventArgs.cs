/*
 * Event data carrying one serial number string, with no address or state.
 */
using System;

namespace Talteto.HWApi.Interface.ConnectionBox
{
  public class DetectedEventArgs : EventArgs
  {
    public string SerialNumber { get; set; }
  }
}
