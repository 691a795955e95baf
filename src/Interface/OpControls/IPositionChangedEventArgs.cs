using Talteto.HWApi.Interface.OpControls;

namespace Talteto.HWApi.Interface.OpControls
{
  /// <summary>
  /// Information about a position changed event.
  /// </summary>
  public class IPositionChangedEventArgs<T>
  {
    /// <summary>
    /// Gets the callback name
    /// </summary>
    public string Name { set; get; }

    /// <summary>
    /// Gets the position type
    /// </summary>
    public T Position { set; get; }

    /// <summary>
    /// Gets the timestamp
    /// </summary>
    public uint Timestamp { set; get; }
  }
}
