using System;
using System.Collections.Generic;
using System.Linq;

namespace Priritia.Utils.Configuration
{
    /// <summary>
    /// The user's indexing choice for one source: the source URIs (stores, folders) chosen for
    /// indexing and those excluded. A URI covers itself and everything below it.
    /// </summary>
    public class SearchPlatformSourceSettings
    {
        /// <summary>
        /// URIs chosen for indexing; when empty, the whole source is.
        /// </summary>
        public IList<string> IncludedSources { get; } = new List<string>();

        /// <summary>
        /// URIs excluded from indexing; they win over included ones.
        /// </summary>
        public IList<string> ExcludedSources { get; } = new List<string>();

        public bool IsSourceIndexed(string sourceUri)
        {
            return !ExcludedSources.Any(uri => Covers(uri, sourceUri))
                   && (IncludedSources.Count == 0 || IncludedSources.Any(uri => Covers(uri, sourceUri)));
        }

        private static bool Covers(string uri, string sourceUri)
        {
            return sourceUri.Equals(uri, StringComparison.OrdinalIgnoreCase)
                   || sourceUri.StartsWith(uri + "\\", StringComparison.OrdinalIgnoreCase);
        }
    }
}
