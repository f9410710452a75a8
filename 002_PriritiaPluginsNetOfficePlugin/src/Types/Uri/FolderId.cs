/*
 * Wraps a raw string as a FolderId, usable wherever an ISubSourceId is expected, through the
 * StringType base.
 */
using System;

using Priritia.Common.Library.System.Strings;
using Priritia.Common.Definitions.Uri;

namespace Priritia.Plugins.NetOfficePlugin.Types.Uri
{
    public class FolderId : StringType, ISubSourceId
    {
        public FolderId( string str ) : base( str, true ) 
        {
        }
    }
}
