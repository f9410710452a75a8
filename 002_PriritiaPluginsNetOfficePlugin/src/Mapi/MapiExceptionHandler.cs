using System;
using System.Runtime.InteropServices;
using Priritia.Common.Library.Exception;
using Priritia.Common.Logging;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;

namespace Priritia.Plugins.NetOfficePlugin.Mapi
{
    // Encapsulates central MAPI exception handling.
    static class MapiExceptionHandler
    {
        /// <summary>
        /// The exception itself, when it is a COM exception, or else its inner exception is checked.
        /// An RPC failure found there is rethrown as OutlookOfflineException. Anything else,
        /// including null input, returns false.
        /// </summary>
        internal static bool Handle(Exception exception, string description = null, LoggingProperties properties = null)
        {
            const int RpcServerUnavailable = unchecked((int)0x800706BA);
            const int RpcCallFailed = unchecked((int)0x800706BE);

            if (exception != null && (exception as COMException ?? exception.InnerException as COMException) is COMException comException)
            {
                int code = comException.ErrorCode;
                if (code == RpcServerUnavailable || code == RpcCallFailed)
                {
                    if (properties == null)
                    {
                        properties = new LoggingProperties();
                    }
                    // Negative HRESULTs print as their unsigned bit pattern. For example,
                    // RpcServerUnavailable is logged as "0x800706BA".
                    properties.Add("HResult", string.Format("0x{0:X8}", code));
                    throw new OutlookOfflineException(description, exception).Describe(properties, false);
                }
            }

            return false;
        }
    }
}
