using System;
using System.Collections.Generic;
using System.Linq;

namespace Priritia.Utils.Configuration
{
    /// <summary>
    /// The user's indexing choice for one source: the source URIs (stores, folders) excluded from
    /// indexing. A URI covers itself and everything below it.
    /// </summary>
    public class SearchPlatformSourceSettings
    {
        /// <summary>
        /// URIs excluded from indexing.
        /// </summary>
        public IList<string> ExcludedSources { get; } = new List<string>();

        public bool IsSourceIndexed(string sourceUri)
        {
            return !ExcludedSources.Any(uri => Covers(uri, sourceUri));
        }

        private static bool Covers(string uri, string sourceUri)
        {
            return sourceUri.Equals(uri, StringComparison.OrdinalIgnoreCase)
                   || sourceUri.StartsWith(uri + "\\", StringComparison.OrdinalIgnoreCase);
        }
    }
}
