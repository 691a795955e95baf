/*
 * Settable IConnectionBoxWorkArea that pairs a distance value with its work-area zone.
 */
using Talteto.HWApi.Interface.ConnectionBox;

namespace Talteto.HWApi.Implementation
{
  class ConnectionBoxWorkAreaImpl : IConnectionBoxWorkArea
  {
    public double Distance { get; set; }
    public ConnectionBoxWorkAreaZone Zone { get; set; }
  }
}
