namespace Talteto.HWApi.Implementation
{
    /// <summary>
    /// Exception for "Not equipped" errors
    /// </summary>
    public class NotEquippedException : System.Exception
    {
        /// <summary>
        /// Constuctor
        /// </summary>
        /// <param name="innerException">Inner exception</param>
        public NotEquippedException(System.Exception innerException)
            : base(innerException.Message, innerException)
        {
            
        }
    }
}
