using System.Collections.Generic;
using Priritia.Common.Definitions.SearchPlatform;
using static Priritia.Plugins.CommonPlugin.Plugin;

namespace Priritia.Plugins.NetOfficePlugin.Extractors
{
    /// <summary>
    /// Outlook sticky note item extractor.
    /// </summary>
    public class StickyNoteExtractor : OutlookExtractor
    {
        /// <summary>
        /// Configuration
        /// </summary>
        private static readonly OutlookConfiguration OutlookConfiguration = new OutlookConfiguration();

        /// <summary>
        /// Gets this extractor's configuration.
        /// </summary>
        internal override OutlookConfiguration Configuration
        {
            get { return OutlookConfiguration; }
        }

        /// <summary>
        /// Gets this extractor's input content types.
        /// </summary>
        internal static DocumentContentTypeList InputContentTypes
        {
            // Only sticky notes are routed to this extractor.
            get { return new DocumentContentTypeList(OutlookPlugin.InputContentTypes.StickyNote); }
        }

        /// <summary>
        /// Pushes a descriptor of this extractor into a given list.
        /// </summary>
        /// <param name="extractors">List to push descriptor into.</param>
        internal static void PushInto(IList<ExtractorDescriptor> extractors)
        {
            extractors.Add(new ExtractorDescriptor(InputContentTypes, OutputContentTypes, InputContentFormats, () => new StickyNoteExtractor()));
        }
    }
}
