/*
 * Gives a raw string its own type, GalItemId, which is accepted wherever an IDocumentId is
 * expected.
 */
using System;

using Priritia.Common.Library.System.Strings;
using Priritia.Common.Definitions.Uri;

namespace Priritia.Plugins.NetOfficePlugin.Types.Uri
{
    public class GalItemId : StringType, IDocumentId
    {
        public GalItemId( string str ) : base( str, true ) 
        {
        }
    }
}
