namespace Talteto.HWApi.Implementation
{
    /// <summary>
    /// Exception for invalid value errors
    /// </summary>
    public class InvalidValueException : System.Exception
    {
        /// <summary>
        /// Constuctor
        /// </summary>
        /// <param name="innerException">Inner exception</param>
        public InvalidValueException(System.Exception innerException)
            : base(innerException.Message, innerException)
        {
            
        }
    }
}
