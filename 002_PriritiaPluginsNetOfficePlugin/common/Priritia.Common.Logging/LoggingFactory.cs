using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Priritia.Common.Logging
{
    /// <summary>
    /// Creates loggers named after the type that asks for them.
    /// </summary>
    public static class LoggingFactory
    {
        /// <summary>
        /// Returns a logger named after the calling method's type. Not inlined, so that the frame
        /// above is the caller's.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Logger GetLogger()
        {
            Type caller = new StackFrame(1, false).GetMethod().DeclaringType;
            return new Logger(caller != null ? caller.FullName : "Unknown");
        }
    }
}
