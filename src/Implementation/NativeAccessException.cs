namespace Talteto.HWApi.Implementation
{
    /// <summary>
    /// Exception for native driver/library errors
    /// </summary>
    public class NativeAccessException : System.Exception
    {
        /// <summary>
        /// Constuctor
        /// </summary>
        /// <param name="innerException">Inner exception</param>
        public NativeAccessException(System.Exception innerException)
            : base(innerException.Message, innerException)
        {
            
        }
    }
}
