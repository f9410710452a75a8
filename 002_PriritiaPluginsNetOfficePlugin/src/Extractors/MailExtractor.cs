/*
 * Registers an extractor for Outlook mail-like items. PushInto adds a descriptor that pairs the
 * accepted input types with output types, input formats and a factory that makes a new
 * MailExtractor when invoked. Configuration returns one static OutlookConfiguration shared by all
 * instances.
 */
using System.Collections.Generic;

using Priritia.Common.Definitions;
using Priritia.Common.Definitions.SearchPlatform;
using Priritia.Common.Library.System.Strings;
using Priritia.Common.Library.Exception;
using Priritia.Common.Logging;
using static Priritia.Plugins.CommonPlugin.Plugin;
using Priritia.Plugins.NetOfficePlugin.Mapi.Items;
using Priritia.Plugins.NetOfficePlugin.Types;
using Priritia.Plugins.NetOfficePlugin.Types.Uri;

using Interop.IndexingPlugins;

namespace Priritia.Plugins.NetOfficePlugin.Extractors
{
    /// <summary>
    /// A plug-in that extracts Exchange Mail Items. 
    /// </summary>
    public class MailExtractor : OutlookExtractor
    {
        /// <summary>
        /// Initializes a new instance of the Priritia.Plugins.NetOfficePlugin.Extractors.MailExtractor class.
        /// </summary>
        public MailExtractor() : base()
        {
        }

        /// <summary>
        /// A new list is built on each read. It accepts four input types: notes, task requests,
        /// meetings and posts.
        /// </summary>
        internal static DocumentContentTypeList InputContentTypes
        {
            get
            {
                var inputContentTypes = new DocumentContentTypeList();

                inputContentTypes.Add(OutlookPlugin.InputContentTypes.Note);
                inputContentTypes.Add(OutlookPlugin.InputContentTypes.TaskRequest);
                inputContentTypes.Add(OutlookPlugin.InputContentTypes.Meeting);

                // MAPI posts
                inputContentTypes.Add(OutlookPlugin.InputContentTypes.Post);

                return inputContentTypes;
            }
        }

        /// <summary>
        /// Created once for the class, kept apart from the field GalExtractor holds, and shared by
        /// every MailExtractor instance.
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
        /// Appends exactly one descriptor and leaves existing entries as they are. The lambda
        /// delays construction until the factory is called.
        /// </summary>
        internal static void PushInto(IList<ExtractorDescriptor> extractors)
        {
            extractors.Add(new ExtractorDescriptor(
                InputContentTypes,
                OutputContentTypes,
                InputContentFormats,
                () => { return new MailExtractor(); }
                ));
        }
    }
}
