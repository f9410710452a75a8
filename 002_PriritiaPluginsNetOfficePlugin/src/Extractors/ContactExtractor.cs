using System.Collections.Generic;

using Priritia.Common.Definitions.SearchPlatform;
using Priritia.Common.Definitions.Uri;

using Priritia.Common.Library.Exception;
using Priritia.Common.Library.COM;

using Priritia.Plugins.CommonPlugin;
using static Priritia.Plugins.CommonPlugin.Plugin;
using Priritia.Plugins.NetOfficePlugin.Types.Uri;
using Priritia.Plugins.NetOfficePlugin.Types.Exceptions;
using Priritia.Plugins.NetOfficePlugin.Mapi;
using Priritia.Plugins.NetOfficePlugin.Mapi.Items;

namespace Priritia.Plugins.NetOfficePlugin.Extractors
{
    /// <summary>
    /// Outlook 2003, 2007 and above contact item extractor.
    /// </summary>
    public class ContactExtractor : OutlookExtractor
    {
        #region Constructors

        /// <summary>
        /// Constructs a contact extractor.
        /// </summary>
        public ContactExtractor()
        {
        }

        #endregion

        #region Internal static methods

        /// <summary>
        /// Gets this extractor's input content types.
        /// </summary>
        internal static DocumentContentTypeList InputContentTypes
        {
            // Contacts and distribution lists both go to this extractor and share its
            // configuration.
            get { return new DocumentContentTypeList(OutlookPlugin.InputContentTypes.Contact, OutlookPlugin.InputContentTypes.DistList); }
        }

        /// <summary>
        /// Pushes a descriptor of this extractor into a given list.
        /// </summary>
        /// <param name="extractors">List to push descriptor into.</param>
        internal static void PushInto(IList<ExtractorDescriptor> extractors)
        {
            // Uses the inherited output types and input formats together with this class's
            // factory.
            extractors.Add(new ExtractorDescriptor(InputContentTypes, OutputContentTypes, InputContentFormats, Create));
        }


        #endregion

        #region OutlookExtractor overrides

        /// <summary>
        ///  Configuration.
        /// </summary>
        private static readonly OutlookConfiguration OutlookConfiguration = new OutlookConfiguration();
        /// <summary>
        /// Gets this extractor's configuration.
        /// </summary>
        internal override OutlookConfiguration Configuration
        {
            // Returns this class's own static configuration, so settings passed to SetConfig apply
            // to all contact extractors.
            get { return OutlookConfiguration; }
        }
        #endregion

        #region Static

        /// <summary>
        /// Creates instances of this class.
        /// </summary>
        /// <returns>A new instance of this class.</returns>
        private static Interop.IndexingPlugins.IDocumentExtractor Create()
        {
            // Each call returns a new instance, so every instance opens its own lazily created
            // session.
            return new ContactExtractor();
        }

        #endregion
    }
}
