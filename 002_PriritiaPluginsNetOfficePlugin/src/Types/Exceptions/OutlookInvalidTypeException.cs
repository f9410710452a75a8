/*
 * Signals an invalid type, always with the E_FAIL code and an optional inner exception.
 */
using System;

namespace Priritia.Plugins.NetOfficePlugin.Types.Exceptions
{
    public class OutlookInvalidTypeException : OutlookException
    {
        public OutlookInvalidTypeException(string description, Exception e = null) :
            base(description, Constants.E_FAIL, e)
        {
        }
    }
}
