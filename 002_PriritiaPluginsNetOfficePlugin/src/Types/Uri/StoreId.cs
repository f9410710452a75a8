/*
 * Wraps a string as StoreId, an ISubSourceId that differs from FolderId only by its type.
 */
using System;

using Priritia.Common.Library.System.Strings;
using Priritia.Common.Definitions.Uri;

namespace Priritia.Plugins.NetOfficePlugin.Types.Uri
{
    public class StoreId : StringType, ISubSourceId
    {
        public StoreId( string str ) : base( str, true ) 
        {
        }
    }
}
