namespace Talteto.HWApi.Interface.OpControls
{
    /// <summary>
    /// Interface providing base functions for all OpControls
    /// </summary>
    public interface IOpControlsBase : System.IDisposable
    {
        /// <summary>
        /// Name of the control specified in Open
        /// </summary>
        string Name { get; }
    }
}
