/*
 * Event data carrying one settable unsigned address value and nothing else.
 */
using System;

namespace Talteto.HWApi.Interface.ConnectionBox
{
  public class AddressChangedEventArgs : EventArgs
  {
    public uint Address { get; set; }
  }
}
