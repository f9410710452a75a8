/*
 * Reports errors in reaching MAPI items. Both constructors pass the same fixed HRESULT; the one
 * without a description supplies a generic message.
 */
using System;

namespace Priritia.Plugins.NetOfficePlugin.Types.Exceptions
{
    public class OutlookMapiException : OutlookException
    {
        public OutlookMapiException(string description, Exception e = null) :
            base(description, unchecked((int) 0x80040201), e)
        {
        }

        public OutlookMapiException(Exception e = null) :
            base("Error accessing item.", unchecked((int) 0x80040201), e)
        {
        }
    }
}
