/*
 * Wraps a string as ItemId, an IDocumentId type that cannot be swapped for GalItemId.
 */
using System;

using Priritia.Common.Library.System.Strings;
using Priritia.Common.Definitions.Uri;

namespace Priritia.Plugins.NetOfficePlugin.Types.Uri
{
    public class ItemId : StringType, IDocumentId
    {
        public ItemId( string str ) : base( str, true ) 
        {
        }
    }
}
