/*
 * Logs an exception and rethrows it wrapped: native access errors stay NativeAccessException, and
 * all others become a plain Exception.
 */
using System;
using System.Diagnostics;

namespace Talteto.HWApi.Implementation
{
    /// <summary>
    /// Exception handling
    /// </summary>
    public class ExceptionHandler
    {
        /// <summary>
        /// Handle exception in wrappers
        /// </summary>
        public static void HandleException(Exception e)
        {
            if (e is NativeAccessException)
            {
                Trace.TraceInformation("NativeAccessException: '{0}'", e.Message);

                throw new NativeAccessException(e);
            }

            Trace.TraceError("Exception in HWApi implementation: '{0}'", e.Message);

            // The original exception is kept as the inner exception with its message.
            throw new Exception(e.Message, e);
        }
    }
}
