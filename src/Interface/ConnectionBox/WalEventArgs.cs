/*
 * Event data with a distance and zone, the pair ConnectionBoxWorkAreaImpl also holds.
 */
using System;

namespace Talteto.HWApi.Interface.ConnectionBox
{
  public class WalEventArgs : EventArgs
  {
    public double Distance { get; set; }
    public ConnectionBoxWorkAreaZone Zone { get; set; }
  }
}
