using Talteto.HWApi.Interface.OpControls;

namespace Talteto.HWApi.Interface.OpControls
{
  /// <summary>
  /// Information about a type label key event.
  /// </summary>
  public class IKeyEventArgs
  {
    /// <summary>
    /// Gets the callback name
    /// </summary>
    public string Name { set; get; }

    /// <summary>
    /// Gets the keycode
    /// </summary>
    public uint KeyCode { set; get; }

    /// <summary>
    /// Gets the raw keycode
    /// </summary>
    public uint KeyCodeRaw { set; get; }

    /// <summary>
    /// Gets the keystate
    /// </summary>
    public KeyState State { set; get; }

    /// <summary>
    /// Gets the timestamp
    /// </summary>
    public uint Timestamp { set; get; }
  }
}
