/*
 * Triages exceptions for plug-in code. An exception marked with IOutlookException gets the
 * description and properties attached, and Handle returns true. Any other exception is wrapped in
 * a new OutlookException and thrown, so Handle never returns false.
 */
using System;
using Priritia.Common.Library.Exception;
using Priritia.Common.Logging;

namespace Priritia.Plugins.NetOfficePlugin.Types.Exceptions
{
    internal class OutlookExceptionHandler
    {
        internal bool Handle(Exception exception, string description = null, LoggingProperties properties = null)
        {
            if (exception is IOutlookException)
            {
                exception.Describe(description, properties);
                return true;
            }
            throw new OutlookException(description, e: exception);
        }
    }
}
