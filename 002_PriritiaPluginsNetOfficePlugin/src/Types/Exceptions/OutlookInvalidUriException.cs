/*
 * Raised when URI text cannot be parsed, as OutlookUri.Parse, StoreUri.Parse and AttachmentId.Wrap
 * do; it always carries E_FAIL.
 */
using System;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;

namespace Priritia.Plugins.NetOfficePlugin.Types.Exceptions
{
    public class OutlookInvalidUriException : OutlookException
    {
        public OutlookInvalidUriException(string description, Exception e = null) :
            base(description, Constants.E_FAIL, e)
        {
        }
    }
}
