/*
 * Sets up extraction of Gal items. PushInto registers a descriptor that pairs the accepted input
 * type, the vCard and plain-text outputs and the MAPI input format with a factory for new
 * instances. When an extractor runs, FetchItem checks the format, turns the input content (a
 * string or SysUri) into a GalItemUri and asks GalItemFactory for the item through the inherited
 * Session.
 */
using System;
using System.Collections.Generic;

using Priritia.Common.Definitions;
using Priritia.Common.Definitions.Uri;
using Priritia.Common.Definitions.SearchPlatform;
using Priritia.Common.Library.System.Strings;
using Priritia.Common.Library.Exception;
using Priritia.Common.Logging;
using static Priritia.Plugins.CommonPlugin.Plugin;
using Priritia.Plugins.NetOfficePlugin.Mapi.Items;
using Priritia.Plugins.NetOfficePlugin.Mapi.Items.GalItems;
using Priritia.Plugins.NetOfficePlugin.Types;
using Priritia.Plugins.NetOfficePlugin.Types.Uri;

using Interop.IndexingPlugins;

namespace Priritia.Plugins.NetOfficePlugin.Extractors
{
    /// <summary>
    /// A plug-in that extracts Gal Items. 
    /// </summary>
    public class GalExtractor : OutlookExtractor
    {
        /// <summary>
        /// Initializes a new instance of the GalExtractor class.
        /// </summary>
        public GalExtractor () : base()
        {
        }

        /// <summary>
        /// Each read builds a fresh list, so adding to a returned list changes no later result. The
        /// Gal type is the only input type.
        /// </summary>
        internal static DocumentContentTypeList InputContentTypes
        {
            get
            {
                var inputContentTypes = new DocumentContentTypeList();
                inputContentTypes.Add(OutlookPlugin.InputContentTypes.Gal);

                return inputContentTypes;
            }
        }

        /// <summary>
        /// Two output types are offered, vCard text and plain text, in that order.
        /// </summary>
        internal static DocumentContentTypeList OutputContentTypes
        {
            get
            {
                var outputContentTypes = new DocumentContentTypeList();
                outputContentTypes.Add(OutlookPlugin.OutputContentTypes.TextXvCard);
                outputContentTypes.Add(OutlookPlugin.OutputContentTypes.TextPlain);

                return outputContentTypes;
            }
        }

        /// <summary>
        /// MAPI is the only input format, and FetchItem rejects any other.
        /// </summary>
        internal static DocumentContentFormatList InputContentFormats
        {
            get
            {
                var inputContentFormats = new DocumentContentFormatList();
                inputContentFormats.Add(OutlookPlugin.ContentFormatMapi);

                return inputContentFormats;
            }
        }

        /// <summary>
        /// Created once for the class and shared by every GalExtractor instance through
        /// Configuration.
        /// </summary>
        private readonly static OutlookConfiguration OutlookConfiguration = new OutlookConfiguration();

        internal override OutlookConfiguration Configuration
        {
            get
            {
                return OutlookConfiguration;
            }
        }

        /// <summary>
        /// Appends one descriptor, so a list holding two descriptors holds three afterwards. The
        /// lambda delays construction until the factory is invoked.
        /// </summary>
        internal static void PushInto(IList<ExtractorDescriptor> extractors)
        {
            extractors.Add(new ExtractorDescriptor(
                InputContentTypes,
                OutputContentTypes,
                InputContentFormats,
                () => { return new GalExtractor(); }
                ));
        }

        protected override Item FetchItem(DocumentContentFormat inputContentFormat, object inputContent)
        {
            // The format check runs first, so non-MAPI input fails with NotSupportedException
            // before the content is inspected.
            if (!inputContentFormat.Equals(OutlookPlugin.ContentFormatMapi))
            {
                throw new NotSupportedException().Describe("Unsupported input format.", "Content format", inputContentFormat.ToString());
            }

            GalItemUri galItemUri = FetchGalItemUriFromObject(inputContent);
            // A null parse result becomes OutlookInvalidTypeException instead of being passed to
            // the factory.
            if (galItemUri == null)
            {
                throw new Types.Exceptions.OutlookInvalidTypeException("Invalid input content type.");
            }

            return GalItemFactory.GetItem(galItemUri, this.Session);
        }

        protected GalItemUri FetchGalItemUriFromObject(object inputContent)
        {
            // A string is wrapped into a SysUri and any other object is cast. An object that is
            // neither a string nor a SysUri gives null.
            SysUri uri = inputContent is string ? SysUri.Wrap(inputContent as string) : inputContent as SysUri;
            if (uri == null)
            {
                throw new Types.Exceptions.OutlookInvalidTypeException("Invalid input content type.").Describe("type", inputContent.GetType());
            }

            return GalItemUri.Parse(uri);
        }
    }
}
